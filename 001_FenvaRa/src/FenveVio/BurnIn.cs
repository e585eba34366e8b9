/*
 * Runs an external burn tool taken from a configured folder and follows its standard output to
 * track a percentage and decide pass or fail. Before the tool starts, byte 0 of extension unit 11
 * is rewritten on every attached UVC device. Init must run before StartBurn, because StartBurn
 * takes the folder, tool name and arguments from the settings Init copies. GetVersion decodes a
 * dotted version from extension unit 12, and a native SDK check can replace it with "DeviceBusy".
 * A log file is written only when verinfo.xml holds a TestInfo entry.
 */
using System;
namespace FenveVio
{
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Diagnostics;
    using FenvaRa.UVCExtension;
    using System.Xml;
    using System.Threading;
    using System.Linq;

    public class BurnIn : IBurnMethod
    {
        /// <summary>
        /// Settings copied in by Init; StartBurn reads the tool folder, tool name, arguments and
        /// serial-burn flag from here.
        /// </summary>
        private BurnToolInfo m_DLLInfo = new BurnToolInfo();

        /// <summary>
        /// Reset to 0 by Init and StartBurn, set from "progress:" lines, and set to 95 or 100 when
        /// a pass line arrives.
        /// </summary>
        private double m_nProcessPersent = 0;
        /// <summary>
        /// Its bExist flag decides whether LogFile writes anything, and its Name becomes part of
        /// the log file name.
        /// </summary>
        private BurnTestInfo m_BurnTestInfo = new BurnTestInfo();

        private struct BurnTestInfo
        {
            public bool bExist;
            public string strDllName;
            public int nTimes;
            public bool bWriteLog;
            public int nDelaySec;
        }

        /// <summary>
        /// GetVersion passes device type 0, treats the return value as whether the query worked,
        /// and treats the ref flag as whether the device is busy.
        /// </summary>
        [DllImport("ScsiSdkGC311.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsDeviceRunning(ref bool bIsRunning, int nDeviceType);

        public double nProcessPersent => m_nProcessPersent;

        public int StartBurn()
        {
            BurnInState burnInState = BurnInState.Fail;
            Process oProcess = null;

            // Reloaded before the first LogFile call, so logging follows the current verinfo.xml
            // even if it changed after Init.
            m_BurnTestInfo = GetFWBurnTestInfo();

            try
            {
                m_nProcessPersent = 0;

                if (!Directory.Exists(m_DLLInfo.strBinSource))
                {
                    throw new Exception("Wrong directory input.");
                }

                string[] oFileNames = Directory.GetFiles(m_DLLInfo.strBinSource);
                // A case-insensitive substring match on each full path, so any file whose path
                // contains the configured tool name qualifies; the first match is launched.
                var oBurnToolFiles = oFileNames.Where(x => x.ToLower().Contains(m_DLLInfo.strBurnExe.ToLower()));

                if (oBurnToolFiles.Count() <= 0)
                {
                    throw new Exception("Error: Exe count == 0");
                }

                FileInfo oBurnToolFileInfo = GetFileInfo(oBurnToolFiles.First());
                if (oBurnToolFileInfo == null)
                {
                    throw new Exception("Error: oExecuteProgram == null");
                }

                // Stops any running copies of the tool first, matched by file name without its
                // extension.
                KillProcess(oBurnToolFileInfo.Name);
                UVCExtensionMethod oUVCExtension = new UVCExtensionMethod();
                oUVCExtension.Init();
                // Errors inside the extension-unit methods are swallowed, so the tool is launched
                // even if this step wrote nothing.
                oUVCExtension.SetGC553IspMode();

                oProcess = CreateProcess(oBurnToolFileInfo, m_DLLInfo.strBurnBin);
                if (oProcess == null)
                {
                    throw new Exception("Null process.");
                }

                LogFile("Start Burn ========================");
                // Reads until the tool closes its output, or stops early once progress exceeds
                // 100. If the stream ends without a "burn pass" line, the result stays Fail.
                while (!oProcess.StandardOutput.EndOfStream)
                {
                    if(m_nProcessPersent > 100)
                    {
                        break;
                    }
                    string strLog = oProcess.StandardOutput.ReadLine();
                    if (string.IsNullOrWhiteSpace(strLog))
                    {
                        continue;
                    }
                    else
                    {
                        strLog = strLog.ToLower();
                    }

                    Console.WriteLine(strLog);
                    LogFile("StartBurn => "+strLog);

                    if (strLog.Contains("burn pass"))
                    {
                        // When a serial-number burn is configured, 95 is reported instead of 100.
                        m_nProcessPersent = m_DLLInfo.bIsSerialBurn ? 95 : 100;
                        burnInState = BurnInState.Success;

                    }
                    else if (strLog.Contains("fail") || strLog.Contains("failed"))
                    {
                        // A line containing "fail" throws into the catch below, even after a pass
                        // line, and the result becomes Fail.
                        throw new Exception("GC553 burn failed.");
                    }
                    else if (strLog.Contains("progress:"))
                    {
                        // Dropping nine characters assumes the line starts with "progress:";
                        // "progress:42" gives 42, and a remainder that does not parse throws and
                        // fails the burn.
                        var percentString = strLog.Substring(9); //--> string = "progress:0".

                        int nCurrent = 0;
                        if (!int.TryParse(percentString, out nCurrent))
                        {
                            throw new Exception("Fail");
                        }
                        m_nProcessPersent = nCurrent;
                        LogFile("Current =>" + m_nProcessPersent + "%");
                    }
                    else if (strLog.Contains("cannot find device"))
                    {
                        throw new Exception("GC553 burn failed, because there is no device.");
                    }

                }
            }
            catch (Exception e)
            {
                DebugView(e.Message);
                LogFile("StartBurn occur error, " + e.Message);
                // Exceptions from setup, launch and parsing all end here, so each of them produces
                // a Fail result.
                burnInState = BurnInState.Fail;
            }

            if (oProcess != null)
            {
                // Waits at most five seconds for the tool to exit, then releases the process
                // handle.
                oProcess.WaitForExit(5000);
                oProcess.Dispose();
            }

            // A fixed five-second pause before returning, whatever the result.
            Thread.Sleep(5000);
            LogFile("StartBurn Finished. Result: "+ (burnInState== BurnInState.Success? "Success" : "Fail") + " ========================");

            //return 1 is success, anything else is fail.
            return (int)burnInState;
        }
        public int BurnFailCover()
        {
            return (int)BurnInState.Fail;
        }

        public int BurnSerialNumberFailCover()
        {
            return (int)BurnInState.Fail;
        }

        /// <summary>
        /// Returns 0 unconditionally and writes nothing to the device.
        /// </summary>
        public int BurnSerialNumber()
        {
            return 0;
        }

        private string GetSerialNumber()
        {
            string strSN = "";

            return strSN;
        }

        /// <summary>
        /// Copies each setting from oInfo field by field, reloads the test info, creates an empty
        /// log file when a TestInfo entry exists, and always returns Success.
        /// </summary>
        public int Init(BurnToolInfo oInfo)
        {
            m_nProcessPersent = 0;
            m_DLLInfo.bIsNeedBurn = oInfo.bIsNeedBurn;
            m_DLLInfo.bIsSerialBurn = oInfo.bIsSerialBurn;
            m_DLLInfo.bIsVersionTool = oInfo.bIsVersionTool;
            m_DLLInfo.nDurationSec = oInfo.nDurationSec;
            m_DLLInfo.strBinSource = oInfo.strBinSource;
            m_DLLInfo.strBurnBin = oInfo.strBurnBin;
            m_DLLInfo.strBurnExe = oInfo.strBurnExe;
            m_DLLInfo.strDllName = oInfo.strDllName;
            m_DLLInfo.strSerialConfig = oInfo.strSerialConfig;
            m_DLLInfo.strSerialExe = oInfo.strSerialExe;

            DebugView("SUCCESS");

            m_BurnTestInfo = GetFWBurnTestInfo();
            if (this.m_BurnTestInfo.bExist)
            {
                if (!File.Exists("Test_" + m_BurnTestInfo.strDllName + "_GC553.txt"))
                {
                    // The using block writes nothing, so this only creates an empty file.
                    using (StreamWriter sw = new StreamWriter("Test_" + m_BurnTestInfo.strDllName + "_GC553.txt")) { }
                }
            }

            return (int)BurnInState.Success;
        }

        /// <summary>
        /// Returns the dotted version read from unit 12, or an empty string when listing fails, no
        /// device is present or an exception occurs. Returns "DeviceBusy" whenever the native
        /// running check succeeds and reports the device running.
        /// </summary>
        public string GetVersion()
        {
            string strVersion = "";
            try
            {
                UVCExtensionMethod oUVCExtension = new UVCExtensionMethod();
                if(!oUVCExtension.Init())
                {
                    return strVersion;
                }

                if (!oUVCExtension.bIsAnyDeviceExist())
                {
                    return strVersion;
                }

                strVersion = oUVCExtension.GetUpdateVersion();
            }
            catch (Exception e)
            {
                DebugView("ex:" + e.Message);
                DebugView("exIn:" + e.InnerException);
                LogFile("GetVersion occur error, " + e.Message);
                strVersion = "";
            }
            DebugView(strVersion);
            bool bIsRunning = true;
            // This runs after the read, so "DeviceBusy" replaces even a version that was read
            // successfully.
            var bIsSuccess = IsDeviceRunning(ref bIsRunning, 0);

            if (bIsSuccess)
            {
                if (bIsRunning)
                {
                    strVersion = "DeviceBusy";
                }
            }
            return strVersion;
        }

        /// <summary>
        /// Throws for a blank path or a missing file; StartBurn turns these exceptions into a Fail
        /// result.
        /// </summary>
        private FileInfo GetFileInfo(string strPath)
        {
            if (string.IsNullOrWhiteSpace(strPath))
            {
                throw new Exception("Path is null or empty.");
            }

            FileInfo fileInfo = new FileInfo(strPath);
            if (fileInfo == null)
            {
                throw new Exception("FileInfo is null.");
            }

            if (!fileInfo.Exists)
            {
                throw new Exception("File is not exists.");
            }

            return fileInfo;
        }

        /// <summary>
        /// Kills each process named like the file without its extension, skipping the current
        /// process. Example: "tool.exe" becomes "tool". A process that cannot be killed is passed
        /// to DebugView and the loop continues.
        /// </summary>
        private void KillProcess(string ProcessName)
        {
            FileInfo oFileInfo = new FileInfo(ProcessName);
            ProcessName = oFileInfo.Name.Replace(oFileInfo.Extension, "");

            Process oThisProcess = Process.GetCurrentProcess();
            Process[] oTargetProcess = Process.GetProcessesByName(ProcessName);

            for (int i = 0; i < oTargetProcess.Length; i++)
            {
                try
                {
                    if (oTargetProcess[i].Id != oThisProcess.Id)
                    {
                        oTargetProcess[i].Kill();
                    }
                }
                catch (Exception e)
                {
                    DebugView($"ProcessName :{oTargetProcess[i].ProcessName}, Error: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Calls are removed unless DEBUG or TRACE is defined, and the body is empty, so nothing
        /// passed here is kept; LogFile holds the lasting record.
        /// </summary>
        [Conditional("DEBUG"), Conditional("TRACE")]
        private void DebugView(string strDebug, params object[] args)
        {
        }

        /// <summary>
        /// Starts the tool hidden, in its own folder, with standard output redirected so StartBurn
        /// can read it line by line; redirection needs UseShellExecute false. With bIsTest true
        /// nothing starts and null is returned, which StartBurn treats as failure.
        /// </summary>
        private Process CreateProcess(FileInfo oFileInfo, string strArguments, bool bIsTest = false)
        {
            Process oProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = oFileInfo.FullName,
                    WorkingDirectory = oFileInfo.DirectoryName,
                    Arguments =  strArguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            LogFile("CreateProcess [FileName]: " + oProcess.StartInfo.FileName);
            LogFile("CreateProcess [WorkingDirectory]: " + oProcess.StartInfo.WorkingDirectory);
            LogFile("CreateProcess [Arguments]: " + oProcess.StartInfo.Arguments);
            LogFile("CreateProcess [UseShellExecute]: " + oProcess.StartInfo.UseShellExecute);
            LogFile("CreateProcess [RedirectStandardOutput]: " + oProcess.StartInfo.RedirectStandardOutput);
            LogFile("CreateProcess [CreateNoWindow]: " + oProcess.StartInfo.CreateNoWindow);

            if (!bIsTest)
            {
                oProcess.Start();
            }
            else
            {
                return null;
            }

            return oProcess;
        }

        /// <summary>
        /// Reads verinfo.xml from the current working directory. bExist ends false when the file is
        /// missing, the root element is not FWUPdate, there are no TestInfo elements, or any other
        /// error occurs.
        /// </summary>
        private BurnTestInfo GetFWBurnTestInfo()
        {
            var ret = new BurnTestInfo();
            ret.bExist = true;
            try
            {
                string strPath = "verinfo.xml";
                if (!File.Exists(strPath))
                {
                    throw new Exception("Can't find Version Info");
                }

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;
                XmlDocument oXmlDoc = new XmlDocument();

                using (XmlReader oXmlReader = XmlReader.Create(strPath, settings))
                {
                    oXmlReader.MoveToContent();

                    oXmlDoc.Load(oXmlReader);
                    var rootNode = oXmlDoc.SelectSingleNode("FWUPdate");
                    var oTestInfoList = rootNode.SelectNodes("TestInfo");
                    if (oTestInfoList.Count == 0)
                    {
                        ret.bExist = false;
                        return ret;
                    }
                    // Each TestInfo element overwrites only the fields it sets, so the last
                    // element's attributes win and attributes it lacks keep earlier values.
                    foreach (XmlNode oTestInfoNode in oTestInfoList)
                    {
                        var oTimesAttribute = oTestInfoNode.Attributes["Times"];
                        if (oTimesAttribute != null)
                        {

                            string strValue = oTimesAttribute.Value;
                            // A failed parse leaves 0, which the next line raises to 1, as it does
                            // a negative count.
                            int.TryParse(strValue, out ret.nTimes);
                            if (ret.nTimes <= 0) ret.nTimes = 1;
                        }
                        var oDelaySecAttribute = oTestInfoNode.Attributes["DelaySec"];
                        if (oDelaySecAttribute != null)
                        {
                            string strValue = oDelaySecAttribute.Value;
                            int.TryParse(strValue, out ret.nDelaySec);
                        }
                        var oNameAttribute = oTestInfoNode.Attributes["Name"];
                        if (oNameAttribute != null)
                        {
                            ret.strDllName = oNameAttribute.Value;
                        }

                        var oLogAttribute = oTestInfoNode.Attributes["Log"];
                        if (oLogAttribute != null)
                        {
                            var strValue = oLogAttribute.Value;
                            // Accepts "true" or "false" in any case; anything else gives false.
                            bool.TryParse(strValue, out ret.bWriteLog);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                ret.bExist = false;
            }
            return ret;
        }

        /// <summary>
        /// Writes to a Test_ file named after the TestInfo Name in the current working directory,
        /// creating the file if needed. Each line gets a 12-hour time prefix without a date, or the
        /// raw text is written when bIsWriteLine is false. Nothing is written unless test info
        /// exists, and write errors are swallowed.
        /// </summary>
        private void LogFile(string strLog, bool bIsWriteLine = true)
        {
            try
            {
                if (this.m_BurnTestInfo.bExist)
                {
                    if (!File.Exists("Test_" + m_BurnTestInfo.strDllName + "_GC553.txt"))
                    {
                        using (StreamWriter sw = new StreamWriter("Test_" + m_BurnTestInfo.strDllName + "_GC553.txt"))
                        {
                            if (bIsWriteLine)
                            {
                                sw.WriteLine(DateTime.Now.ToString("h:mm:ss tt") + ": " + strLog);
                            }
                            else
                            {
                                sw.Write(strLog);
                            }
                        }
                    }
                    else
                    {
                        // This text is always added, making the file longer over time if it is not deleted.
                        using (StreamWriter sw = File.AppendText("Test_" + m_BurnTestInfo.strDllName + "_GC553.txt"))
                        {
                            if (bIsWriteLine)
                            {
                                sw.WriteLine(DateTime.Now.ToString("h:mm:ss tt") + ": " + strLog);
                            }
                            else
                            {
                                sw.Write(strLog);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }

    }
}
