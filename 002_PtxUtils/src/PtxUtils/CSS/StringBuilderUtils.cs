using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PtxUtils.Fonts;

namespace PtxUtils.CSS
{
	public static class StringBuilderUtils
	{
		#region StringBuilder extentions
		/// <summary>
		/// We want to install the regular or plain styles first so that the
		/// platform prefers them over any other style where style is not
		/// explicitly requested.  This method sorts the fontStyles array so
		/// that the ones with none of these style keyword in them come first,
		/// then the ones with 'bold' (but not 'italic'), and finally the ones
		/// with italic.
		/// </summary>
		private static IEnumerable<String> SortIntoLikelyRequiredPrecedence(string[] fontStyles)
		{
			// Three filters over the same array: names with neither keyword, then bold without
			// italic, then anything with italic. A name holding "bold" and "italic" lands only in
			// the third pass, so each style appears once; matching ignores case.
			var pass1 = fontStyles.Where(x =>
				!x.ToLowerInvariant().Contains("italic") && !x.ToLowerInvariant().Contains("bold"));
			var pass2 = fontStyles.Where(x =>
				x.ToLowerInvariant().Contains("bold") && !x.ToLowerInvariant().Contains("italic"));
			var pass3 = fontStyles.Where(x =>
				x.ToLowerInvariant().Contains("italic"));

			return pass1.Concat(pass2).Concat(pass3);
		}

		/// <param name="fontStyles">Array of Tahoma, Tahoma Bold, Tahoma Italic, etc.</param>
		private static string GetExplicitStyle(IEnumerable<string> fontStyles, bool bold, bool italic)
		{
			if (!(italic || bold))
				return null; // Don't set local. Client must support regular weight with inherited styles and omit build ones.

			// First style whose italic and bold flags both match, skipping any with "caps". For
			// bold only, " Bold" matches but " Bold Italic" does not. Returns null when none
			// match, and the caller then writes no extra face.
			return fontStyles.FirstOrDefault(x =>
			{
				string lowerStyle = x.ToLowerInvariant();
				return lowerStyle.Contains("italic") == italic && lowerStyle.Contains("bold") == bold && !lowerStyle.Contains("caps"); // Exclude Caps for Doulos...
			});
		}

        /// <summary>
        /// "@font-face {"+
        ///	"font-family: \"" + DCF + "\"; src: local(\"Doulos SIL Compact\"), local(\"Doulos SIL\");"+
        ///	"}\r\n"+
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="font"></param>
        /// <param name="fontFamilies"></param>
        /// <returns></returns>
        public static StringBuilder AppendCssFontFace(this StringBuilder sb, string font, IEnumerable<string> fontFamilies)
		{
			// An empty or null font name writes nothing and hands back the same builder, so
			// chained appends still work.
			if (string.IsNullOrEmpty(font))
				return sb;

			//font name can be Doulos, multilingual, Doulos SIL, DejaVu Sans,...
			StringBuilder localFont = new StringBuilder();

			// Fallback suffixes used when the platform lookup is skipped or finds nothing. Each
			// one is appended straight after the font name, so each keeps its leading space.
			var styles = new[] { " Regular", " Normal", " Bold" }; // default ones...
			var allStyles = styles;
			var foundStyles = false;
		    string windowsFilesUrl = null;

            if (Platform.IsAndroid)
		    {
                // On Android only the first font file is used, through a relative "fonts/" url by
                // file name. No file means no rule at all.
                var fontFile = FontFileFinder.Default.GetFilesForFont(font).FirstOrDefault();
                if (fontFile == null)
                    return sb;
                var file = new FileInfo(fontFile);

		        sb.AppendLine("@font-face {");
		        sb.AppendFormat("    font-family: \"{0}\";\n", font);
		        sb.AppendFormat("    src: url(\"{0}\");\n", "fonts/" + file.Name);
		        sb.AppendLine("}");
		        return sb;
		    }
            else if (Platform.IsWindows)
			{
                // The collection needs to be reusable, so make sure it is.
		        var families = fontFamilies as List<string> ?? fontFamilies.ToList();
                // The families are passed on as a list, so a lazy sequence is not enumerated more
                // than once.
                allStyles = FontFileFinder.Default.GetStylesForFont(families, font).ToArray();
                foundStyles = allStyles.Any();
                var fontFile = FontFileFinder.Default.GetFilesForFont(font).FirstOrDefault();
                if (fontFile != null)
                    windowsFilesUrl = $@", url(""{UriHelper.CreateUri(fontFile)}"")";
			}
		    // When no styles were found, the default suffixes still feed the local() list below.
		    // foundStyles stays false, so the separate bold and italic faces are skipped.
		    if (!foundStyles)
				allStyles = styles;
			// This sorting is now excessive since some of the clients (including Adobe programs) were ignoring styles
			// other than the regular, but since it works and is already done, sticking with it for now.  We could consider
			// only including the regular weight and ignoring the other styles.  Alternatively, we could post a bug on it.
			foreach (var style in SortIntoLikelyRequiredPrecedence(allStyles))
			{
				localFont.AppendFormat(", local(\"{0}{1}\")", font, style);
			}

            sb.AppendLine("@font-face {");
            sb.AppendFormat("    font-family: \"{0}\";\n", font);
            // Example for font "Tahoma" with no found styles: src: local("Tahoma"), local("Tahoma
            // Regular"), local("Tahoma Normal"), local("Tahoma Bold"). A Windows file url, if
            // found, comes last.
            sb.AppendFormat("    src: local(\"{0}\"){1}{2};\n", font, localFont, windowsFilesUrl);
            // FieldWorks ignores explicit weight descriptors, so we need to hack support for it when the regular is omitted.
			// Omission of these descriptors results in broken documents when rendered in some other browsers
            // since it defaults to 400/Normal, ignoring any other explicit bold/style installed faces.
            sb.AppendFormat("    font-weight: normal;\n");
            sb.AppendLine("}");

			// Explicit bold and italic faces are written only from styles the platform actually
			// reported, never from the guessed defaults.
			if (!foundStyles)
				return sb;

			// Each extra face reuses the same family name and differs only in weight or style, so
			// the renderer can pick it by descriptor.
			var boldLocal = GetExplicitStyle(allStyles, true, false);
			if (boldLocal != null)
			{
                sb.AppendLine("@font-face {");
                sb.AppendFormat("    font-family: \"{0}\";\n", font);
                sb.AppendFormat("    src: local(\"{0}{1}\");\n", font, boldLocal);
                sb.AppendFormat("    font-weight: bold;\n");
                sb.AppendLine("}");
			}
			var itLocal = GetExplicitStyle(allStyles, false, true);
			if (itLocal != null)
			{
                sb.AppendLine("@font-face {");
                sb.AppendFormat("    font-family: \"{0}\";\n", font);
                sb.AppendFormat("    src: local(\"{0}{1}\");\n", font, itLocal);
                sb.AppendFormat("    font-style: italic;\n");
                sb.AppendLine("}");
			}
			var boldItalLocal = GetExplicitStyle(allStyles, true, true);
			if (boldItalLocal != null)
			{
                sb.AppendLine("@font-face {");
                sb.AppendFormat("    font-family: \"{0}\";\n", font);
                sb.AppendFormat("    src: local(\"{0}{1}\");\n", font, boldItalLocal);
                sb.AppendFormat("    font-weight: bold;\n");
                sb.AppendFormat("    font-style: italic;\n");
                sb.AppendLine("}");
			}
			return sb;
		}

		public static StringBuilder AppendCssFontDetails(this StringBuilder sb, string font, int? size)
		{
			return AppendCssFontDetails(sb, font, size, null, null);
		}

		public static StringBuilder AppendCssFontDetails(this StringBuilder sb, string font, int? size, string fontFeature, string lang)
		{
			// The font name goes in unescaped, so a name holding a double quote would end the
			// string early.
			sb.AppendFormat(" font-family:\"{0}\";\n", font);
		    if (!string.IsNullOrEmpty(fontFeature))
		        sb.AppendFormat(" -moz-font-feature-settings:{0};\n", FontFeatureUtils.Convert(fontFeature));
		    if (!string.IsNullOrEmpty(lang))
		        sb.AppendFormat(" -moz-font-language-override:\"{0}\";\n", lang);
		    if (size != null)
				sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " font-size:{0}pt;\n", size);

			return sb;
		}
		#endregion

        public static StringBuilder AppendCssForWhitespace(this StringBuilder sb, string prefix)
        {
            // Every "PREFIX_" in the template is replaced by the given prefix. The classes match
            // the CssClassName of the entries, for example "autoReplace autoReplace_E080".
            sb.Append(@"
                    .PREFIX_autoReplace
                    {
                    font-family: 'SymChar';
                    width: 0;
                    }
                    .PREFIX_autoReplace.autoReplace_E08F
                    {
                    font-size: .75em;
                    }
                    .PREFIX_autoReplace.autoReplace_E082
                    {
                    font-size: .75em;
                    }
                    .PREFIX_autoReplace.autoReplace_E083
                    {
                    font-size: .75em;
                    }       

                    .PREFIX_autoReplace.autoReplace_E087:before
                    {
                    color: (color: font_whitespace);
                    content: '\E087';
                    text-indent: initial;
                    position: absolute;
                    }
                    .PREFIX_autoReplace.autoReplace_E086:before
                    {
                    color: (color: font_whitespace);
                    content: '\E086';
                    text-indent: initial;
                    position: absolute;
                    }
                    .PREFIX_autoReplace.autoReplace_E080:before
                    {
                    color: (color: font_whitespace);
                    content: '\E080';
                    text-indent: initial;
                    position: absolute;
                    margin-left: -.05em;
                    }
                    .PREFIX_autoReplace.autoReplace_E082:before
                    {
                    color: (color: font_whitespace);
                    content: '\E082';
                    text-indent: initial;
                    font-size: 1.5em;
                    position: absolute;
                    margin-left: -.05em;
                    }
                    .PREFIX_autoReplace.autoReplace_E083:before
                    {
                    color: (color: font_whitespace);
                    content: '\E083';
                    text-indent: initial;
                    font-size: 1.5em;
                    position: absolute;
                    margin-left: -.05em;
                    }
                    .PREFIX_autoReplace.autoReplace_E08D:before
                    {
                    color: (color: font_whitespace);
                    content: '\E08D';
                    text-indent: initial;
                    position: absolute;
                    /*margin-left: .25em;*/
                    }
                    .PREFIX_autoReplace.autoReplace_E08E:before
                    {
                    color: (color: font_whitespace);
                    content: '\E08E';
                    text-indent: initial;
                    position: absolute;
                    margin-left: -.09em;
                    }
                    .PREFIX_autoReplace.autoReplace_E08F:before
                    {
                    color: (color: font_whitespace);
                    content: '\E08F';
                    font-size: 1.5em;
                    text-indent: initial;
                    position: absolute;
                    margin-left: -.05em;
                    }
                    .PREFIX_autoReplace.autoReplace_E081:before
                    {
                    color: (color: font_whitespace);
                    content: '\E081';
                    text-indent: initial;
                    position: absolute;
                    }
                    .PREFIX_autoReplace.autoReplace_E079:before
                    {
                    color: (color: font_whitespace);
                    content: '\E079';
                    text-indent: initial;
                    position: absolute;
                    }
                    .PREFIX_autoReplace.autoReplace_E077:before
                    {
                    color: (color: font_whitespace);
                    content: '\E077';
                    text-indent: initial;
                    position: absolute;
                    }
                    .PREFIX_autoReplace.autoReplace_E078:before
                    {
                    color: (color: font_whitespace);
                    content: '\E078';
                    text-indent: initial;
                    position: absolute;
                    }
                    .PREFIX_autoReplace.autoReplace_E090:before
                    {
                    color: (color: font_whitespace);
                    content: '\E090';
                    text-indent: initial;
                    position: absolute;
                    }
                    .PREFIX_autoReplace.autoReplace_E091:before
                    {
                    color: (color: font_whitespace);
                    content: '\E091';
                    text-indent: initial;
                    position: absolute;
                    }
                    .PREFIX_autoReplace.autoReplace_E052:before
                    {
                    color: (color: font_whitespace);
                    content: '\E052';
                    text-indent: initial;
                    position: absolute;
                    }
                    ".Replace("PREFIX_", prefix));

        string fontFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Fonts).Replace("\\","/");
        sb.Append(@"@font-face {font-family: ""SymChar"";src: local(""SymChar""), url(""file:///" + fontFolder + @"/SymChar-Regular.ttf"");    font-weight: normal;}");
            return sb;
        }
	}
}
