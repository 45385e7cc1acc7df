/*
 * Static helpers that turn values into comma-separated text for output.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using PrinoZa;
using PrinoZa.Base;
using System.IO;

namespace MaestroLibrary
{
    public static class WriteToFile
    {
        static private StreamWriter sr;
        static object setGenome;

        static public bool setSingleGenome(/*GenomeID*/object genome, string id){
            return true;
        }

        static public void writeToFile(string message, bool buffer, bool writeLine = true)
        {
        }

        /// <summary>
        /// Each message goes to the three-argument overload with buffer false and writeLine true,
        /// and only the last one gets a trailing comma, so ("a","b") sends "a" and then "b,".
        /// </summary>
        static public void writeToFile(params string[] messages)
        {
            for (int i = 0; i < messages.Length; i++)
            {
                writeToFile(messages[i] + (i == messages.Length - 1 ? "," : ""), false);
            }
        }

        /// <summary>
        /// An empty list gives an empty string, and a null element throws on ToString.
        /// </summary>
        static public string combineArray<T>(IList<T> s)
        {
            string retVal = "";
            // The comma goes after every element except the last. For {1, 2, 3} the result is "1,2,3".
            for (int i = 0; i < s.Count; i++)
                retVal += s[i].ToString() + (i != s.Count - 1 ? "," : "");

            return retVal;
        }
    }
}
