/*
 * Reads a Word document's text with Syncfusion DocIO, splits it into lines and copies the text
 * found between known section headings into public string fields. ParseCV loads the lines first,
 * then for each section uses FindLine to locate a start heading and the nearest later heading that
 * ends it, and AggregateLines to join the lines in between. Each section is searched from the top
 * of the document on its own, so one section going missing does not affect the others.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;


namespace SelfEvaluation.Helpers
{
    class CVParser
    {
        public string Societies;
        public string EditorRoles;
        public string Honors;
        public string Presentations;
        public string BookNumber;

        /// <summary>
        /// Document lines in order. FindLine and AggregateLines index into this list, so ParseCV
        /// must fill it before either is used. It is never cleared, so a second ParseCV call
        /// appends after the earlier lines.
        /// </summary>
        private ArrayList CVLines;

        public CVParser()
        {
            Societies = "";
            EditorRoles = "";
            Honors = "";
            Presentations = "";
            BookNumber = "";
            
            CVLines = new ArrayList();
        }

        private int FindLine(string pLabel, int pStartLine)
        {
            bool found = false;
            bool eof = false;
            int currentLine = pStartLine;
            int retLine = -1;
            // A '|' in pLabel separates alternative headings. A line matches if it contains any
            // one of them, ignoring case. The result is the first matching index at or after
            // pStartLine, or -1 when none matches.
            string[] labels = pLabel.Split('|');
            while ((!found) && (!eof))
            {
                if (currentLine < CVLines.Count)
                {
                    for (int i = 0; i < labels.Length; i++)
                    {
                        if (CVLines[currentLine].ToString().ToUpper().Contains(labels[i].ToUpper()))
                        {
                            found = true;
                            retLine = currentLine;
                            break;
                        }
                    }
                    
                }
                else
                {
                    eof = true;
                }
                currentLine++;
            }
            return retLine;
        }

        public string AggregateLines(int pStart, int pEnd)
        {
            string ret = "";

            for (int i = pStart+1; i < pEnd; i++)
                ret += CVLines[i].ToString() + "<br>";

            return ret;
        }

        public int ParseCV(string pFilename)

        {
            try
            {
                StringBuilder ret = new StringBuilder();
                int iLine;

                using (WordDocument document = new WordDocument(pFilename))
                { 
                    string text = document.GetText();
                    Console.Write(text);
                    // The text is split on '\n' alone.
                    string[] t = text.Split('\n');
                    for (int i = 0; i < t.Length; i++)
                        CVLines.Add(t[i]);
                }

                iLine = FindLine("Professional Societies", 0);
                if (iLine > 0)
                {
                    int iLineEnd = FindLine("Grant Review Activities|Editorial Activities|Honors and Prizes|Report of Funded and Unfunded Projects|Report of Local Teaching and Training", iLine);
                    if (iLineEnd > 0)
                    {
                        Societies = AggregateLines(iLine, iLineEnd);
                    }
                }

                iLine = FindLine("Editorial Activities", 0);
                if (iLine > 0)
                {
                    int iLineEnd = FindLine("Honors and Prizes|Report of Funded and Unfunded Projects|Report of Local Teaching and Training", iLine);
                    if (iLineEnd > 0)
                    {
                        EditorRoles = AggregateLines(iLine, iLineEnd);
                    }
                }

                iLine = FindLine("Honors and Prizes", 0);
                if (iLine > 0)
                {
                    int iLineEnd = FindLine("Report of Funded and Unfunded Projects|Report of Local Teaching and Training", iLine);
                    if (iLineEnd > 0)
                    {
                        Honors = AggregateLines(iLine, iLineEnd);
                    }
                }

                iLine = FindLine("Report of Regional, National and International Invited Teaching and Presentations", 0);
                if (iLine > 0)
                {
                    int iLineEnd = FindLine("Report of Clinical Activities and Innovations|Report of Scholarship", iLine);
                    if (iLineEnd > 0)
                    {
                        Presentations = AggregateLines(iLine, iLineEnd);
                    }
                }
    
                // Returns 1 on success. Returns -1 on any exception; fields set before the failure
                // keep their values.
                return 1; 
            }

            catch (Exception)
            {
                return -1;
            }

        }
    }
}
