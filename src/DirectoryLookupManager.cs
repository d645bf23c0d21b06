/*
 * Answers whether a SIP address is in an exception list read one line per entry from a file. The
 * constructor first makes sure the appName folder under common application data exists. If no copy
 * of the file is there yet, it copies the file from the program directory. It then reads only that
 * shared copy.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace HelloDoor
{
    public class DirectoryLookupManager
    {
        private string _dirLookupExceptionConfigFile = ConfigurationManager.AppSettings["dirExceptionConfigFile"];
        private List<string> _exceptionList;

        public DirectoryLookupManager()
        {
            var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            commonPath = Path.Combine(commonPath, ConfigurationManager.AppSettings["appName"]);
            if (!Directory.Exists(commonPath))
            {
                Directory.CreateDirectory(commonPath);
            }

            string currentDirFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _dirLookupExceptionConfigFile);
            string dirFile = Path.Combine(commonPath, _dirLookupExceptionConfigFile);

            if (!File.Exists(dirFile))
                File.Copy(currentDirFile, dirFile);

            _dirLookupExceptionConfigFile = dirFile;
            LoadList();
        }

        private void LoadList()
        {
            _exceptionList = new List<string>(File.ReadAllLines(_dirLookupExceptionConfigFile));
        }

        public bool isAddressInExceptionList(string SipAddress)
        {
            // The match is exact and case-sensitive, and lines are compared as read, without
            // trimming.
            return _exceptionList.Any(s => s.Equals(SipAddress));
        }
    }
}
