using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Paratext.Data;
using Paratext.Data.Repository;

namespace Tests.Merging
{
	/// <summary>
	/// One version of a file in a merge, as a send/receive hands it to a merger (UTF-8 text).
	/// </summary>
	public sealed class MergeFile : IProjectFileClassifier
	{
		public MergeFile(string text, DateTime modified = default(DateTime), ScrText scrText = null, int bookNum = 0)
		{
			Text = text;
			ModificationDateTime = modified;
			ScrText = scrText;
			BookNum = bookNum;
		}

		public ScrText ScrText { get; }
		public byte[] Data { get; set; }
		public string Text
		{
			get => Data == null ? null : Encoding.UTF8.GetString(Data).TrimStart('\uFEFF');
			set => Data = value == null ? null : Encoding.UTF8.GetBytes(value);
		}
		public FileVersion FileVersion => null;
		public DateTime ModificationDateTime { get; }
		public int BookNum { get; }
		public void Read(string fullPathName) => Data = File.ReadAllBytes(fullPathName);
	}

	/// <summary>
	/// The three versions and the users' names.
	/// </summary>
	public sealed class MergeData : IProjectFileMergeData
	{
		public MergeData(IProjectFileClassifier mine, IProjectFileClassifier parent, IProjectFileClassifier theirs)
		{
			Mine = mine;
			Parent = parent;
			Theirs = theirs;
		}

		public static MergeData Of(string mine, string parent, string theirs) =>
			new MergeData(new MergeFile(mine), new MergeFile(parent), new MergeFile(theirs));

		public IProjectFileClassifier Mine { get; }
		public IProjectFileClassifier Parent { get; }
		public IProjectFileClassifier Theirs { get; }
		public string MyName => "Ann";
		public string TheirName => "Bob";
		public List<MergeMessage> MergeMessages { get; } = new List<MergeMessage>();
	}
}
