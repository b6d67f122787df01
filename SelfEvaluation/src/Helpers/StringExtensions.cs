/*
 * String helpers: null-or-empty tests usable as extension calls, capitalising the first character,
 * trimming HTML and dropping characters XML cannot hold. CleanHtml parses the input with
 * HtmlAgilityPack and removes meta, link, style and comment nodes. It then strips every attribute
 * from p and span elements and writes the document back out, trimmed.
 */
using System;
using System.IO;
using System.Linq;
using HtmlAgilityPack;

namespace SelfEvaluation.Helpers
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Null or empty input gives an empty string; only the first character changes, so "abc"
        /// becomes "Abc".
        /// </summary>
        public static string FirstCharToUpper(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return char.ToUpper(value[0]) + value.Substring(1);
        }

        public static string CleanHtml(this string value)
        {
            if (value == null)
                return null;

            var sw = new StringWriter();
            var document = new HtmlDocument();
            // SelectNodes returns null when nothing matches, so this empty collection lets each
            // loop below run zero times instead of failing.
            var emptyCollection = new HtmlNodeCollection(document.DocumentNode);

            document.LoadHtml(value);

            foreach (var node in document.DocumentNode.SelectNodes("//meta") ?? emptyCollection)
            {
                node.Remove();
            }

            foreach (var node in document.DocumentNode.SelectNodes("//link") ?? emptyCollection)
            {
                node.Remove();
            }

            foreach (var node in document.DocumentNode.SelectNodes("//style") ?? emptyCollection)
            {
                node.Remove();
            }

            foreach (var node in document.DocumentNode.SelectNodes("//comment()") ?? emptyCollection)
            {
                node.Remove();
            }

            foreach (var node in document.DocumentNode.SelectNodes("//p") ?? emptyCollection)
            {
                node.Attributes.RemoveAll();
            }

            foreach (var node in document.DocumentNode.SelectNodes("//span") ?? emptyCollection)
            {
                node.Attributes.RemoveAll();
            }

            document.Save(sw);
            return sw.ToString().Trim();
        }

        public static string CleanInvalidXmlChars(this string value)
        {
            if (value == null)
                return null;

            // Each char is tested alone by XmlConvert.IsXmlChar, which rejects surrogate halves,
            // so characters outside the Basic Multilingual Plane, such as emoji, are dropped too.
            return new string(value.Where(c => System.Xml.XmlConvert.IsXmlChar(c)).ToArray());
        }
    }
}
