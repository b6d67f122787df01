/*
 * Extracts sections of a CV stored as a Word document into HTML-ready strings. ParseCV opens the
 * file read-only through Word interop and stores each paragraph as one line in CVLines. For each
 * of four sections it then finds the heading with FindLine, finds the next listed heading after
 * it, and joins the lines between them with AggregateLines. A section whose start or end heading
 * is not found keeps its current value, which is an empty string after construction. ParseCV
 * returns 1 when it finishes and -1 if any exception is thrown; FindLine and AggregateLines only
 * give results once CVLines has been filled.
 */
using System;
using System.Collections;
using System.Text;

namespace SelfEvaluation.Helpers
{
    class CvParser
    {
        public string Societies;
        public string EditorRoles;
        public string Honors;
        public string Presentations;
        public string BookNumber;
        /// <summary>
        /// Holds the paragraph text in document order, one entry per paragraph with carriage
        /// returns removed. These indexes are what FindLine returns and what AggregateLines takes.
        /// </summary>
        private ArrayList CVLines;

        public CvParser()
        {
            Societies = "";
            EditorRoles = "";
            Honors = "";
            Presentations = "";
            BookNumber = "";
            CVLines = new ArrayList();
        }

        /// <summary>
        /// Returns the index of the first line at or after pStartLine that contains any of the
        /// '|'-separated alternatives in pLabel, compared case-insensitively as substrings, or -1
        /// if none does. The line at pStartLine itself is tested too. Example: the label "Honors
        /// and Prizes|Report of Scholarship" matches a line reading "HONORS AND PRIZES:".
        /// </summary>
        private int FindLine(String pLabel, int pStartLine)
        {
            bool lFound = false;
            bool lNotFound = false;
            int lCount = pStartLine;
            int ret = -1; 
            String[] lSplit;

            lSplit = pLabel.Split('|');

            while ((lFound == false) && (lNotFound == false))
            {
                if (lCount < CVLines.Count)
                {
                    for (int x = 0; x < lSplit.Length; x++)
                    {
                        if (CVLines[lCount].ToString().ToUpper().Contains(lSplit[x].ToUpper()))
                        {
                            lFound = true;
                            ret = lCount;
                            break;
                        }
                    }
                    
                }
                else
                    lNotFound = true;

                lCount++;
            }

            return (ret);
        }


        public string AggregateLines(int pStart, int pEnd)
        {
            String ret = "";
            for (int x = pStart + 1; x < pEnd; x++)
                ret += CVLines[x].ToString() + "<br>";
            return (ret);
        }

        public int ParseCV(String pFilename)
        {
            try
            { 
                StringBuilder log = new StringBuilder();
                Microsoft.Office.Interop.Word.Application oWord = new Microsoft.Office.Interop.Word.ApplicationClass();
                // Missing.Value fills Word's optional COM parameters, and ReadOnly opens the file
                // without allowing edits.
                object Unknown = System.Reflection.Missing.Value;
                object oPath = pFilename;
                object ReadOnly = true;

                Microsoft.Office.Interop.Word.Document oDoc = oWord.Documents.Open(ref oPath, ref Unknown, ref ReadOnly, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown, ref Unknown);
                // Word's Paragraphs collection is 1-based, hence x + 1.
                for (int x = 0; x < oDoc.Paragraphs.Count; x++)
                    CVLines.Add(oDoc.Paragraphs[x + 1].Range.Text.ToString().Replace("\r", ""));

                int iLine = FindLine("Professional Societies", 0);
                int iEndLine;
                // Only positive indexes pass, so a heading found at index 0 is handled the same as
                // one not found.
                if (iLine > 0)
                {
                    // The section ends at whichever of these headings appears first from the start
                    // line on, so a missing later section does not stop extraction.
                    iEndLine = FindLine("Grant Review Activities|Editorial Activities|Honors and Prizes|Report of Funded and Unfunded Projects|Report of Local Teaching and Training", iLine);
                    if (iEndLine > 0)
                    {
                        Societies = AggregateLines(iLine, iEndLine);
                    }
                }

                iLine = FindLine("Editorial Activities", 0);
                if (iLine > 0)
                {
                    iEndLine = FindLine("Honors and Prizes|Report of Funded and Unfunded Projects|Report of Local Teaching and Training", iLine);
                    if (iEndLine > 0)
                    {
                        EditorRoles = AggregateLines(iLine, iEndLine);
                    }
                }

                iLine = FindLine("Honors and Prizes", 0);
                if (iLine > 0)
                {
                    iEndLine = FindLine("Report of Funded and Unfunded Projects|Report of Local Teaching and Training", iLine);
                    if (iEndLine > 0)
                    {
                        Honors = AggregateLines(iLine, iEndLine);
                    }
                }

                // Presentations are bounded by different headings from the other three sections.
                iLine = FindLine("Report of Regional, National and International Invited Teaching and Presentations", 0);
                if (iLine > 0)
                {
                    iEndLine = FindLine("Report of Clinical Activities and Innovations|Report of Scholarship", iLine);
                    if (iEndLine > 0)
                    {
                        Presentations = AggregateLines(iLine, iEndLine);
                    }
                }

                return (1);

            }
            catch (Exception)
            {
                // Any failure, including Word being unable to open the file, is reported only as
                // -1. Fields filled before the failure keep their values.
                return (-1);
            }
        }
    }
}
