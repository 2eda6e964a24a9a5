using System;
using Paratext.Data;
using PtxUtils;

namespace Paratext.Data.Terms
{
    /// <summary>
    /// Biblical terms list type enum.<br />
    /// Must stay in sync with <see cref="BiblicalTerms"/>.
    /// </summary>
    public sealed class BiblicalTermsListType : EnumType
    {
        /// <summary>
        /// The private constructor means values exist only as the static Enum fields below.
        /// </summary>
        private BiblicalTermsListType() { }
        public static readonly Enum<BiblicalTermsListType> Major = new Enum<BiblicalTermsListType>("Major");
        public static readonly Enum<BiblicalTermsListType> All = new Enum<BiblicalTermsListType>("All");
        public static readonly Enum<BiblicalTermsListType> SilNt = new Enum<BiblicalTermsListType>("SilNt");
        public static readonly Enum<BiblicalTermsListType> IndSilNt = new Enum<BiblicalTermsListType>("IndSilNt");
        public static readonly Enum<BiblicalTermsListType> Pt6 = new Enum<BiblicalTermsListType>("Pt6");
        public static readonly Enum<BiblicalTermsListType> My = new Enum<BiblicalTermsListType>("My");
        public static readonly Enum<BiblicalTermsListType> OtherUser = new Enum<BiblicalTermsListType>("OtherUser");
        public static readonly Enum<BiblicalTermsListType> Project = new Enum<BiblicalTermsListType>("Project");
        public static readonly Enum<BiblicalTermsListType> OtherProject = new Enum<BiblicalTermsListType>("OtherProject");
        public static readonly Enum<BiblicalTermsListType> CheckList = new Enum<BiblicalTermsListType>("CheckList");
        public static readonly Enum<BiblicalTermsListType> ImportedList = new Enum<BiblicalTermsListType>("ImportedList");
        public static readonly Enum<BiblicalTermsListType> ExportedList = new Enum<BiblicalTermsListType>("ExportedList");
        /// <summary>
        /// Unknown belongs to none of the user, factory or project groupings.
        /// </summary>
        public static readonly Enum<BiblicalTermsListType> Unknown = new Enum<BiblicalTermsListType>("Unknown");
    }

    /// <summary>
    /// Biblical terms extension methods.
    /// </summary>
    public static class BiblicalTermsListTypeExtensions
    {
        /// <summary>
        /// Determines whether the specified list type is a user list.
        /// </summary>
        public static bool IsUserList(this Enum<BiblicalTermsListType> listType)
        {
            // Only My and OtherUser are user lists.
            return listType == BiblicalTermsListType.My || listType == BiblicalTermsListType.OtherUser;
        }

        // this is used to determine if the biblical term override box should be disabled
        /// <summary>
        /// Determines whether the specified list type is a factory list.
        /// </summary>
        public static bool IsFactoryList(this Enum<BiblicalTermsListType> listType)
        {
            // CheckList and ImportedList count as factory lists. ExportedList, user, project and
            // Unknown lists do not.
            return listType == BiblicalTermsListType.All ||
                listType == BiblicalTermsListType.Major ||
                listType == BiblicalTermsListType.SilNt ||
                listType == BiblicalTermsListType.IndSilNt ||
                listType == BiblicalTermsListType.Pt6 ||
                listType == BiblicalTermsListType.CheckList ||
                listType == BiblicalTermsListType.ImportedList;
        }

        /// <summary>
        /// Determines whether the specified list type is a project or other project list type.
        /// </summary>
        public static bool IsProjectList(this Enum<BiblicalTermsListType> listType)
        {
            // Only Project and OtherProject are project lists.
            return listType == BiblicalTermsListType.Project || listType == BiblicalTermsListType.OtherProject;
        }
    }
}
