using System;
using System.Collections.Generic;
using System.Text;

namespace gc_commons {

    /// <summary>
    /// Used to format Code to selected output model. Uses the special character U+200B to mark the formatted representation of the IR Code that is then parsed downstream to deliver relevant values. 
    /// </summary>
    public class CodeFormat {

        /// <summary>
        /// Builder that holds the resulting output.
        /// </summary>
        private StringBuilder builder;

        /// <summary>
        /// Bookkeeping for gap pulses. Where they start and stop.
        /// </summary>
        public List<Tuple<int, int>> Gaps = new List<Tuple<int, int>>();

        /// <summary>
        /// Bookkeeping for line breaks. Where they start and stop.
        /// </summary>
        public List<Tuple<int, int>> Lines = new List<Tuple<int, int>>();

        /// <summary>
        /// Unused. Line count.
        /// </summary>
        private int lineCount;

        /// <summary>
        /// bookkeeping for start of current line
        /// </summary>
        private int lineStartIndex;


        /// <summary>
        /// Creates a new CodeFormat object.
        /// </summary>
        /// <param name="code">The base Code to be formatted.</param>
        public CodeFormat(Code code) {
            BaseCode = code;
            builder = new StringBuilder();
            HasPreamble = false;
        }

        /// <summary>
        /// The Original Code given to this Format helper.
        /// </summary>
        public Code BaseCode { get; set; }

        /// <summary>
        /// Flag for if preamble has been marked end. If not used, returns false.
        /// </summary>
        public bool HasPreamble { get; set; }

        /// <summary>
        /// Get the offset location where the preamble ends. This allows groupings to be made.
        /// </summary>
        public int PreambleEndIndex { get; set; }

        /// <summary>
        /// Get the offset location where the first line ends. This allows groupings to be made.
        /// </summary>
        public int FirstLineEndIndex { get; set; }

        /// <summary>
        /// Mark the end of the first line. Must be set if you want to tag it with PreambleEnd.
        /// </summary>
        public void MarkFirstLine() {
            // Records the current text length as the end of the first line. Call it right after
            // the header line.
            FirstLineEndIndex = builder.Length;
        }

        /// <summary>
        /// Set the end of the preamble in the format. This helps group the results.
        /// </summary>
        public void MarkPreambleEnd() {
            PreambleEndIndex = builder.Length;
            HasPreamble = true;
        }

        /// <summary>
        /// Return the first line of the format
        /// </summary>
        /// <returns></returns>
        public string GetFirstLine() {
            // Starts at 1 to skip the leading U+200B.
            return GetTextSegment(new Tuple<int, int>(1, FirstLineEndIndex));
        }

        /// <summary>
        /// Return the preamble of the format
        /// </summary>
        /// <returns></returns>
        public string GetPreamble() {
            if (HasPreamble) {
                // Runs from the end of the first line to the marked preamble end. Without
                // MarkPreambleEnd this is empty.
                return GetTextSegment(new Tuple<int, int>(FirstLineEndIndex, PreambleEndIndex));
            } else {
                return "";
            }
        }

        /// <summary>
        /// Append to this format instance.
        /// </summary>
        /// <param name="str">The string to append.</param>
        public void Append(string str) {
            builder.Append(str);
        }

        /// <summary>
        /// Append a full pulse, note that a full pulse has a high and a low component. This just adds them in the correct locations.
        /// </summary>
        /// <param name="part1">The upper pulse value</param>
        /// <param name="part2">The lower pulse value</param>
        public void AppendPulse(int part1, int part2) {
            AppendPulse(new Tuple<int, int>(part1, part2));
        }

        /// <summary>
        /// Append a full pulse, note that a full pulse has a high and a low component. This just adds them in the correct locations.
        /// </summary>
        /// <param name="pair">The pulse tuple to add to the string.</param>
        public void AppendPulse(Tuple<int, int> pair) {
            // Every pulse ends in a comma. ToString trims the final one.
            builder.Append(String.Format("{0},{1},", pair.Item1, pair.Item2));
        }

        /// <summary>
        /// Append a full pulse, note that a full pulse has a high and a low component. 
        /// Additionally, this will register the pulse as a gap pulse for processing later.
        /// It's used for line breaks.
        /// </summary>
        /// <param name="part1">The upper pulse value</param>
        /// <param name="part2">The lower pulse value</param>
        public void AppendGapPulse(int part1, int part2) {
            AppendGapPulse(new Tuple<int, int>(part1, part2));
        }

        /// <summary>
        /// Append a full pulse, note that a full pulse has a high and a low component. This just adds them in the correct locations.
        /// Additionally, this will register the pulse as a gap pulse for processing later.
        /// </summary>
        /// <param name="pair">The pulse tuple to add to the string.</param>
        public void AppendGapPulse(Tuple<int, int> pair) {
            // Gaps hold start and end offsets into the raw text, before any trimming.
            int index = builder.Length;
            AppendPulse(pair);
            Gaps.Add(new Tuple<int, int>(index, builder.Length));
        }

        /// <summary>
        /// Used to extract substrings from the format.
        /// </summary>
        /// <param name="segment">Segment to get and return.</param>
        /// <returns></returns>
        string GetTextSegment(Tuple<int, int> segment) {
            // Offsets are applied to the trimmed text. An end past its length is clamped to the
            // end.
            string text = ToString();
            if (text.Length < segment.Item2) {
                return text.Substring(segment.Item1, text.Length - segment.Item1).Trim();
            } else {
                return text.Substring(segment.Item1, segment.Item2 - segment.Item1).Trim();
            }
        }

        /// <summary>
        /// Get the value of a line from a registered line index (registration is with EndLine(true))
        /// </summary>
        /// <param name="index">Index to get (0,1,2 or maybe n...)</param>
        /// <returns></returns>
        public string GetLine(int index) {
            // Index counts only lines registered with EndLine(true), not every line break.
            return GetTextSegment(Lines[index]);
        }

        /// <summary>
        /// Compares lines using ==.
        /// </summary>
        /// <param name="line1">Line One</param>
        /// <param name="line2">Line Two</param>
        /// <returns></returns>
        public bool LinesAreEqual(int line1, int line2) {
            return GetLine(line1) == GetLine(line2);
        }

        /// <summary>
        /// Appends a new line break. Then registers the index for a new line if desired. 
        /// </summary>
        /// <param name="registerIt">flag to register the end position. If you're not sure, set it to true.</param>
        public void EndLine(bool registerIt) {
            // The line start moves past the newline whether or not the line is registered.
            builder.Append("\n");
            lineCount++;
            if (registerIt) {
                Lines.Add(new Tuple<int, int>(lineStartIndex, builder.Length));
            }
            lineStartIndex = builder.Length;
        }

        /// <summary>
        /// Finishes up the last line of the format. You should call this last in the build operations.
        /// </summary>
        public void Finish() {
            // A trailing line is registered only if it has content. The extra newline is removed
            // again by the Trim in ToString.
            if (lineStartIndex != builder.Length) {
                EndLine(true);
            }
            builder.Append("\n");
        }

        /// <summary>
        /// Generate the string representation of this codeFormat.
        /// </summary>
        /// <returns></returns>
        public override String ToString() {
            // Trim removes the trailing newlines, which lets TrimEnd reach the final pulse comma.
            return builder.ToString().Trim().TrimEnd(new char[] {','});
        }
    }
}
