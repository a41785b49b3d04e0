/*
 * Appends a line of local time, message and, when an exception is given, its Message to the file
 * named by Initialize, which must run first because Write has no other path.
 */
using System;
using System.IO;

namespace Alnotor.DataCollection
{
    public static class Log
    {
        private static string _fileName;

        public static void Initialize(string fileName)
        {
            _fileName = fileName;
        }

        public static void Write(string message)
        {
            Write(message, null);
        }

        public static void Write(string message, Exception ex)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            if (ex != null)
                line += " " + ex.Message;
            File.AppendAllText(_fileName, line + Environment.NewLine);
        }
    }
}
