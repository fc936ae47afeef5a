/*
 * Holds the shared state of the program: settings kept in an XML file in the per-user
 * application-data folder, the web service client and its session handle, the signed-in user
 * record, and the TIFF page paths read from a printer INI file. readSettings must run first,
 * because it sets the folder path that writeXMLSettingsFile, log and clearlogs build their file
 * names from. authenticate turns the stored id and auth string into a session handle, which the
 * user refresh and fax submission then read. log writes to a daily file only when logging is
 * enabled, and falls back to the Windows event log if that write fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics;

namespace GarreLor
{
    
    public class GlobalTools
    {
        /// Tool functions for DRAVITIX Fax Driver Applicaiton
        #region Defined Constants

            public static string APPVERSION = "1.3";
            /// <summary>
            /// Integer form of the version, sent to the update check as the current version number.
            /// </summary>
            public static int IAPPVERSION = 13; 
            /// <summary>
            /// Used as the event-log source name and as the application name passed to the
            /// service's authenticate call.
            /// </summary>
            private const string rootElement = "GarreLor";

        #endregion Defined Constants

        #region Imported Declarations

            #region User32.dll
                [DllImport("User32.dll", CharSet = CharSet.Auto)]
                [SuppressUnmanagedCodeSecurity]
                public static extern bool PeekMessage(out Message msg, IntPtr hWnd,
                   uint messageFilterMin, uint messageFilterMax, uint flags);
            #endregion User32.dll

        #endregion Imported Declarations

        #region Public Variables

        #region Public DRAVITIX Variables

            // API client
            public DravitixApi.DravitixApiClient dravitix = new DravitixApi.DravitixApiClient("DravitixApi.soapEndPoint");

            /// <summary>
            /// Stays null until the user refresh succeeds after authentication.
            /// </summary>
            public DravitixApi.DravitixUser DravitixUser {get; set;}

            /// <summary>
            /// Null means no session. The user refresh and fax submission read Value directly, so
            /// both need a successful authenticate first.
            /// </summary>
            public long? apiHandle = null;

            public DataStore data;

        #endregion

        #region App Variables

            #region Envrionment Vars

            /// <summary>
            /// Set by readSettings to the roaming application-data folder plus a subfolder, ending
            /// in a backslash.
            /// </summary>
            private string envApplicationData; // App data location
            private string envTempFolder; // Temp Folder location

            #endregion

            #region Settings Variables

            public string settingUserId;
            public string settingUserAuth;
            /// <summary>
            /// Stays false until a LogActive element is read, so log writes nothing before the
            /// settings are loaded.
            /// </summary>
            public bool settingLogActive;
            /// <summary>
            /// Stays DateTime.MinValue when the file has no date, so the first read finds the
            /// update check overdue.
            /// </summary>
            public DateTime settingLastUpdateCheck;
            private bool newVersionAvailable;
            #endregion

            #region Tiff Variables
            /// <summary>
            /// Paths of the TIFF pages from the last parsed INI file, in file order; null until a
            /// [TIFF] section has been read.
            /// </summary>
            public List<string> TiffFiles;
            #endregion

        #endregion

        #endregion

        #region Constructors

        public GlobalTools()
        {
            data = new DataStore(this);
        }

        #endregion Constructors

        #region Private Functions

            #region Settings

            /// <summary>
            /// Returns false when the file is absent or any step throws, and true once the file has
            /// been read. Elements are matched by lowercase name anywhere in the document, so a
            /// repeated element's last value wins. Each value is the text node directly after the
            /// element's start tag.
            /// </summary>
            public bool readSettings()
            {
                try
                {
                    envApplicationData = string.Format("{0}\\GarreLor\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    envTempFolder = System.IO.Path.GetTempPath();

                    if (!System.IO.Directory.Exists(envApplicationData))
                    {
                        System.IO.Directory.CreateDirectory(envApplicationData);
                    }

                    string fName = string.Format("{0}GarreLor.xml", envApplicationData);
                    if (!System.IO.File.Exists(fName))
                    {
                        return false;
                    }
                    else
                    {
                        //Read in the settings file
                        System.IO.StreamReader sr = new System.IO.StreamReader(fName);
                        string xmlText = sr.ReadToEnd();
                        sr.Close();
                        StringReader stringReader = new StringReader(xmlText);
                        System.Xml.XmlTextReader tr = new System.Xml.XmlTextReader(stringReader);
                        // Without a resolver the reader does not fetch external DTDs or entities.
                        tr.XmlResolver = null;

                        while (tr.Read())
                        {
                            if (tr.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                if (tr.Name.ToLower() == "userid")
                                {
                                    settingUserId = readNextValue(tr);
                                }

                                if (tr.Name.ToLower() == "authstring")
                                {
                                    settingUserAuth = readNextValue(tr);
                                }

                                if (tr.Name.ToLower() == "logactive")
                                {
                                    // An empty LogActive element gives null here, and strToBool
                                    // throws on it, which ends in the outer catch returning false.
                                    settingLogActive = strToBool(readNextValue(tr));
                                }

                                // An unparseable date falls back to today without failing the
                                // whole read. An empty element gives null, which
                                // Convert.ToDateTime turns into DateTime.MinValue.
                                try
                                {
                                    if (tr.Name.ToLower() == "lastupdatecheck")
                                    {
                                        settingLastUpdateCheck = Convert.ToDateTime(readNextValue(tr));
                                    }
                                }
                                catch (Exception)
                                {
                                    log("Error reading lastUpdateCheck setting");
                                    settingLastUpdateCheck = DateTime.Today;
                                }
                            }
                        }

                        // Example: a last check 10 days ago gives 10 > 7 and runs the check;
                        // exactly 7 days does not.
                        TimeSpan diff = DateTime.Today - settingLastUpdateCheck;
                        if (diff.TotalDays > 7)
                        {
                            // Check for updates if the last check is older than 7 days
                            try
                            {
                                // The result is kept, the date set to today and the file rewritten
                                // only when the call succeeds, so a failed call is tried again on
                                // the next read.
                                newVersionAvailable = dravitix.AreSoftwareUpdatesAvailable("agent", IAPPVERSION);
                                settingLastUpdateCheck = DateTime.Today;
                                writeXMLSettingsFile();
                            }
                            catch (Exception e)
                            {
                                log("Update check exception: " + e.Message);
                            }
                        }
                        
                        return true;
                    }
                }
                catch (Exception e)
                {
                    log("readSettings Exception: " + e.Message);
                    return false;
                }
            }

            /// <summary>
            /// Advances the reader by one node and returns its text if that node is text or CDATA,
            /// otherwise null. For example, an empty element's next node is its end tag, giving
            /// null. The consumed node is skipped by the caller's loop.
            /// </summary>
            private string readNextValue(XmlTextReader reader)
            {
                try
                {
                    reader.Read();

                    if ((reader.NodeType == System.Xml.XmlNodeType.Text) || (reader.NodeType == System.Xml.XmlNodeType.CDATA))
                    {
                        return reader.Value;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("readNextValue: " + e.Message);
                }
            }

            /// <summary>
            /// Accepts 1, y, yes or true in any case; anything else is false, and null throws on
            /// ToLower.
            /// </summary>
            private bool strToBool(string s)
            {
                s = s.ToLower();
                if (s == "1" || s == "y" || s == "yes" || s == "true")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// YES and NO both read back through strToBool to the same value.
            /// </summary>
            private string boolToStr(bool b)
            {
                if (b)
                {
                    return "YES";
                }
                else
                {
                    return "NO";
                }
            }

            /// <summary>
            /// Builds the whole document as one string and replaces any existing file. Id and auth
            /// string are escaped for XML, and the date is written as yyyy-MM-dd. Errors are
            /// logged, not thrown.
            /// </summary>
            public void writeXMLSettingsFile()
            {
                
                try
                {
                    string xmlData = string.Format(
                        @"<?xml version=""1.0"" ?>" +
                        "{0}<GarreLor>{0}<App>{0}" +
                        "\t<LogActive>{1}</LogActive>{0}"  +
                        "\t<UserId>{2}</UserId>{0}" +
                        "\t<AuthString>{3}</AuthString>{0}" +
                        "\t<LastUpdateCheck>{4:yyyy-MM-dd}</LastUpdateCheck>{0}" + 
                        "</App>{0}</GarreLor>{0}", Environment.NewLine, boolToStr(settingLogActive),
                        SecurityElement.Escape(settingUserId), SecurityElement.Escape(settingUserAuth), settingLastUpdateCheck);

                    string fName = string.Format("{0}GarreLor.xml", envApplicationData);

                    if (System.IO.File.Exists(fName))
                    {
                        // The writer below opens in append mode, so without this delete the new
                        // document would follow the old one in the same file.
                        System.IO.File.Delete(fName);
                    }

                    StreamWriter sw = new StreamWriter(fName, true);

                    XmlTextWriter tw = new XmlTextWriter(sw);
                    // WriteRaw passes the prepared text through unchanged, adding no escaping of
                    // its own.
                    tw.WriteRaw(xmlData);
                    tw.Close();

                    sw.Close();

                }
                catch (Exception e)
                {
                    log("Exception creating settings file: " + e.Message);
                }
            }
            #endregion

            public void RefreshDravitixUser()
            {
                // apiHandle.Value throws InvalidOperationException when no handle is set.
                DravitixUser = dravitix.GetDravitixUser(apiHandle.Value);
            }

            /// <summary>
            /// Hashes the lowercase user id followed by the lowercase password, so both are
            /// case-insensitive. The 20-byte SHA-1 result becomes 40 uppercase hex characters. Any
            /// throw, including a null id or password, is logged and gives null.
            /// </summary>
            public string GetAuthString(string password)
            {
                try
                {
                    SHA1 sha = SHA1.Create();
                    byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(settingUserId.ToLower() + password.ToLower()));
                    return ByteArrayToHexString(bytes);
                }
                catch (Exception e)
                {
                    log("GetAuthString Exception: " + e.Message);
                    return null;
                }
            }

            /// <summary>
            /// Each byte becomes two uppercase hex digits, high nibble first. For example, 0x3A
            /// gives 0x3A &gt;&gt; 4 = 3 and 0x3A &amp; 0xF = 10, so the output is "3A".
            /// </summary>
            public static string ByteArrayToHexString(byte[] Bytes)
            {
                StringBuilder Result = new StringBuilder();
                string HexAlphabet = "0123456789ABCDEF";
                foreach (byte B in Bytes)
                {
                    Result.Append(HexAlphabet[B >> 4]);
                    Result.Append(HexAlphabet[B & 0xF]);
                }

                return Result.ToString();
            }

            /// <summary>
            /// A [TIFF] or [EMF] header hands the reader to a helper that consumes the lines after
            /// it, so scanning resumes after that section. Headers must match exactly, including
            /// case. The INI file is deleted only after a full pass; an error is logged, returns
            /// false and leaves the file in place.
            /// </summary>
            public bool parseINIFile(string iniFile)
            {
                try
                {
                    StreamReader sr = new StreamReader(iniFile);
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line == "[TIFF]")
                        {
                            //TIFF
                            parseTIFF(sr);
                        }

                        if (line == "[EMF]")
                        {
                            removeEMFs(sr);
                        }
                    }

                    sr.Close();
                    File.Delete(iniFile);
                }
                catch (Exception e)
                {
                    log("parseINIFile error: " + e.Message);
                    return false;
                }

                return true;
            }

            private void parseTIFF(StreamReader sr)
            {
                // Each call starts a new list, so a later [TIFF] section replaces an earlier one.
                TiffFiles = new List<string>();
                try
                {
                    string line = sr.ReadLine();
                    int iFile = 0;
                    // Reads until a blank line or the end of the file. Entries must run from
                    // File0= upward: a line whose prefix is not the next expected number, such as
                    // Count=2, is skipped without advancing the counter. A line shorter than the
                    // expected prefix makes Substring throw, which keeps the files gathered so
                    // far.
                    while (!string.IsNullOrEmpty(line))
                    {
                        string target = string.Format("File{0}=", iFile);

                        if (line.Substring(0, target.Length) == target)
                        {
                            TiffFiles.Add(line.Substring(target.Length, line.Length - target.Length));
                            iFile += 1;
                        }

                        line = sr.ReadLine();
                    }
                }
                catch (Exception e)
                {
                    log("parseTIFF " + e.Message);
                }
            }

            private void removeEMFs(StreamReader sr)
            {
                try
                {
                    string line = sr.ReadLine();

                    // Expects a Count=n line, then n lines File0= to File(n-1)=, each naming a
                    // file to delete. A line of any other shape stops the removal, and every error
                    // is swallowed.
                    if (line.Length < 6) return;
                    if (line.Substring(0, 6) != "Count=") return;

                    Int16 count = Convert.ToInt16(line.Substring(6, line.Length - 6));
                    for (int i = 0; i < count; i++)
                    {
                        // The prefix length grows with the digits of the index: File9= has 6
                        // characters, File10= has 7 and File100= has 8.
                        Int16 offset = 6;
                        if (i > 9) offset += 1;
                        if (i > 99) offset += 1;

                        line = sr.ReadLine();

                        if (line.Length < offset) return;
                        if (line.Substring(0, offset) != string.Format("File{0}=", i)) return;

                        File.Delete(line.Substring(offset, line.Length - offset));
                    }
                }
                catch (Exception) { }
            }

            #region Error Handling
            /// <summary>
            /// Writes one file per day, named with day, month and two-digit year. Each line is
            /// stamped HH:mm, and any &lt;nl&gt; marker in the message becomes a line break. A
            /// failed file write goes to the event log instead.
            /// </summary>
            public void log(string message)
            {
                if (!settingLogActive) return;

                string fName = string.Format("{0}\\{1:ddMMyy}GarreLor.log", envApplicationData, DateTime.Today);
                string data = string.Format("{0:HH:mm}: {1}", DateTime.Now, message);

                try
                {
                    StreamWriter sw = new StreamWriter(fName, true);
                    data = data.Replace("<nl>", Environment.NewLine);
                    sw.WriteLine(data);
                    sw.Close();
                }
                catch (Exception e)
                {
                    data = string.Format("Writing to log exception: {0}", e.Message);
                    try
                    {
                        writeevent(data, System.Diagnostics.EventLogEntryType.Error);
                    }
                    catch (Exception) { } // the event source can't be made without admin rights; log() must not throw
                }
            }

            /// <summary>
            /// Registers the source under the Application log if it is missing, then writes the
            /// entry. Any failure propagates to the caller.
            /// </summary>
            public void writeevent(string evnt, EventLogEntryType type)
            {
                string strSrc = rootElement;
                string logStr = "Application";

                if (!EventLog.SourceExists(strSrc))
                {
                    EventLog.CreateEventSource(strSrc, logStr);
                }
                EventLog.WriteEntry(strSrc, evnt, type);
            }

            /// <summary>
            /// Deletes a .log file when the span from its last write to the start of today, in
            /// whole days, exceeds iDays. With iDays 7, a span of 8 days 2 hours is deleted; one of
            /// 7 days 20 hours is kept.
            /// </summary>
            public void clearlogs(short iDays)
            {
                DirectoryInfo dir;
                dir = new DirectoryInfo(envApplicationData);

                DateTime fileDate;
                DateTime now;

                foreach (FileInfo file in dir.GetFiles("*.log"))
                {
                    fileDate = file.LastWriteTime;
                    now = DateTime.Today;

                    if ((now - fileDate).Days > iDays)
                    {
                        file.Delete();
                    }
                }
            }

            #endregion

            // Functions
            public bool authenticate()
            {
                try
                {
                    // The handle is stored before the user refresh. If either call throws, which
                    // includes a refresh with a null handle, the error is logged and the method
                    // returns false.
                    apiHandle = dravitix.Authenticate(settingUserId, settingUserAuth, rootElement);
                    RefreshDravitixUser();

                    if (!apiHandle.HasValue)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    log(string.Format("authenticate exception: " + e.Message));
                    return false;
                }
            }
        #endregion

    }

}
