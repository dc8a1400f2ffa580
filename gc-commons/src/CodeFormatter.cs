using System;
using System.Text.RegularExpressions;

namespace gc_commons {
    /// <summary>
    /// Used to expand IRL data.
    /// </summary>
    public class CodeFormatter {

        private const int MAX_LINES = 50;

        /// <summary>
        /// Used to convert IRL command response strings into Code objects. Decodes based on original item spec.
        /// </summary>
        /// <param name="irString">Original unencoded string.</param>
        /// <returns></returns>
        public static Code CodeFromLearnedCommand(String irString) {
            // Anything before "sendir" is dropped. Input without "sendir" returns null rather than
            // throwing.
            int startindex = irString.IndexOf("sendir");
            if (startindex > -1) {
                if (startindex != 0) {
                    irString = irString.Substring(startindex);
                }
                // Brackets and line breaks are stripped and trailing commas trimmed, so both
                // decoders get a plain comma-separated list.
                irString = Regex.Replace(irString, @"[\[\]\r\n]", "");
                irString = irString.TrimEnd(new char[] { ',' });
                // Any capital A to O marks the compressed form, where letters stand for repeated
                // pulse pairs. Anything else is parsed as plain numbers.
                if (Regex.IsMatch(irString, "[A-O]")) {
                    // Compressed. Send to relevant decoder.
                    return CodeFactory.BuildFromGCCompressedFormat(irString);
                } else {
                    // Uncompressed
                    return CodeFactory.BuildFromGCFormat(irString);
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Lays out the header on the first line, the preamble on its own line, then one line per
        /// run that ends in a gap pulse. Throws on a null code.
        /// </summary>
        public static CodeFormat AnalyzeIRL(Code irCode, int gapThreshold) {
            if (irCode == null) throw new UnrecognizedCodeFormatException();
            // Setup utils
            CodeFormat analyzed = new CodeFormat(irCode);
            // Thresholds below 10 are raised to 10.
            if (gapThreshold < 10)
                gapThreshold = 10;
            // This is a pair index, not a number count. For example, preambleLength 4 gives index
            // 2.
            int offset = AdjustedOffset(irCode);
            // The zero-width space leads the text, and GetFirstLine starts at index 1 to skip it.
            analyzed.Append("\u200B");
            analyzed.Append(irCode.GCPreambleString());
            analyzed.Append(",");
            analyzed.EndLine(false);
            analyzed.MarkFirstLine();
            int lineCount = 1;

            // Build loop as ranges delimited by possible gaps
            for (int x = 0; x < irCode.body.Count; x++) {
                // Check for preamble end
                if (offset == x) {
                    analyzed.MarkPreambleEnd();
                    // A zero-length preamble gets no line of its own, but HasPreamble is still
                    // set.
                    if (offset > 0) {
                        analyzed.EndLine(false);
                        lineCount++;
                    }
                }
                // Next, Check for a pulse pair with a gap longer than nominal bit run period
                if (x > offset && irCode.body[x].Item2 >= gapThreshold) {
                    // Found a gap pulse
                    analyzed.AppendGapPulse(irCode.body[x]);
                    // From line 50 on, further gap pulses stay on the last line instead of
                    // starting new ones.
                    if (lineCount < MAX_LINES) {
                        analyzed.EndLine(true);
                        lineCount++;
                    }
                } else {
                    // This is a regular pulse. Append it to the format representation.
                    analyzed.AppendPulse(irCode.body[x]);
                }
            }
            // Finish the format and return.
            analyzed.Finish();
            return analyzed;
        }

        /// <summary>
        /// Returns 1 only when the preamble would run past the body. For example, preambleLength 10
        /// with 3 pairs gives 1.
        /// </summary>
        private static int AdjustedOffset(Code irCode) {
            int offset = irCode.preambleLength / 2;
            if (((irCode.body.Count) - offset) < 0)
                return 1;
            else
                return offset;
        }
    }

    public class UnrecognizedCodeFormatException : FormatException {
        public UnrecognizedCodeFormatException() { }
        public UnrecognizedCodeFormatException(String message) : base(message) { }
        public UnrecognizedCodeFormatException(String message, Exception e) : base(message, e) { }
    }

}
