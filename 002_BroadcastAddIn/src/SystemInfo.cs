/*
 * Builds a one-time snapshot of the machine as display strings: operating system name, UI culture,
 * OS bitness, service pack, processor, Excel edition and staleness, entry assembly and installed
 * .NET Framework versions. The constructor runs every probe once, in a fixed order, and stores
 * each result in a field. After that, the properties only read those fields, except
 * ExcelLinkUpdate and ExcelOutDated, which callers may overwrite. Each probe falls back or
 * swallows errors instead of throwing: the processor is read from the registry and then from
 * environment variables, and the Excel version comes from Excel.exe or else from ExcelDnaUtil.
 * Framework probing writes any exception into its own text.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using ExcelDna.Integration;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;

namespace Broadcast.AddIn
{
    public class SystemInfo
    {
        #region 変数…
        const string CentralProcessorRegistry = @"Hardware\Description\System\CentralProcessor\0"; // HKEY_LOCAL_MACHINE
        const string ProcessorNameKey = "ProcessorNameString"; // Intel、Xeonなどの文字を含む
        const string ProcessorIdentifierKey = "Identifier"; // GenuineIntel、x86などの文字を含む

        // Excel.exe の版数
        const long Excel14CurrentVersion = 14072145000; // 14.0.7214.5000
        const long Excel15CurrentVersion = 15050751001; // 15.0.5075.1001
        const long Excel16CurrentVersion = 16049999999; // 16.0.4999.9999

        string _excelEdition; // Excel12、14などの表記
        string _excelLinkUpdate;
        /// <summary>
        /// Empty means Excel is current; ExcelUpToDate is derived from this being null or empty.
        /// </summary>
        string _excelOutDated;
        string _fullName;
        string _installedCultureName;
        string _bitType;
        string _servicePack;
        string _architectureText;
        string _assemblyInfo;
        string _frameworkInfo;
        #endregion

        #region 項目…
        public string FullName => _fullName;
        public string InstalledCultureName => _installedCultureName;
        public string BitType => _bitType;
        public string ServicePack => _servicePack;
        public string ArchitectureText => _architectureText;
        public string ExcelEdition => _excelEdition;
        public string ExcelLinkUpdate { get => _excelLinkUpdate; set => _excelLinkUpdate = value; }
        public string ExcelOutDated { get => _excelOutDated; set => _excelOutDated = value; }
        public bool ExcelUpToDate => string.IsNullOrEmpty(_excelOutDated); //true:最新, false:更新必要
        public string AssemblyInfo => _assemblyInfo;
        public string FrameworkInfo => _frameworkInfo;

        #endregion

        /// <summary>
        /// All probes run here, so constructing an instance touches the registry and the file
        /// system, and reads Excel.exe version data.
        /// </summary>
        public SystemInfo()
        {
            var computerInfo = new ComputerInfo();
            _fullName = computerInfo.OSFullName;
            _installedCultureName = computerInfo.InstalledUICulture.Name;
            // This is the bitness of the operating system. The Excel edition text instead uses the
            // bitness of the current process, so a 32-bit Excel on 64-bit Windows shows both
            // values.
            _bitType = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            _servicePack = Environment.OSVersion.ServicePack;
            _architectureText = GetProcessorArchitecture();
            GetExcelEditionAndOutDated(out _excelEdition, out _excelLinkUpdate, out _excelOutDated); // ExcelEdition + ExcelLinkUpdate + ExcelOutDated
            _assemblyInfo = GetAssemblyInfo();
            _frameworkInfo = GetFrameworkInfo();
        }

        /// <summary>
        /// Registry data is preferred. If it fails, the environment result is returned whatever its
        /// outcome, so the value can be empty or even null when PROCESSOR_IDENTIFIER is unset.
        /// </summary>
        string GetProcessorArchitecture()
        {
            string processorArchitecture;

            if (TryGetProcessorRegistry(out processorArchitecture))
                return processorArchitecture;

            TryGetProcessorEnvironment(out processorArchitecture);
            return processorArchitecture;
        }

        /// <summary>レジストリからCPUを調べる</summary>
        bool TryGetProcessorRegistry(out string value)
        {
            // Output starts empty so that every false return leaves a defined value, although the
            // exception path may leave a partly built string that the caller then discards.
            value = string.Empty;
            if (!RegistryUtils.CanReadKey(CentralProcessorRegistry))
                return false;

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(CentralProcessorRegistry, RegistryKeyPermissionCheck.ReadSubTree))
                if (key != null)
                {
                    // The name gets a trailing space as a separator for the identifier. When only
                    // the name exists, the Trim below removes that space.
                    var processorNameString = key.GetValue(ProcessorNameKey);
                    if (processorNameString != null)
                        if ("" != processorNameString.ToString())
                            value = value + processorNameString.ToString() + " ";

                    var identifierString = key.GetValue(ProcessorIdentifierKey);
                    if (identifierString != null)
                        if ("" != identifierString.ToString())
                            value = value + identifierString.ToString();
                }
            }
            catch
            {
                return false;
            }

            // Both values missing or blank counts as failure, which sends GetProcessorArchitecture
            // to the environment fallback.
            if (string.IsNullOrWhiteSpace(value))
                return false;

            value = value.Trim();
            return true;
        }

        /// <summary>Systemからアーキテクチャを調べる</summary>
        bool TryGetProcessorEnvironment(out string value)
        {
            value = string.Empty;
            try
            {
                // GetEnvironmentVariable returns null for an unset variable, and that null is what
                // stays in value on the early false return.
                value = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
                if (string.IsNullOrEmpty(value))
                    return false;

                // The fixed label is prefixed whatever the variable holds. The architecture
                // follows after a tab, for example "GenuineIntel = X\tAMD64", or it is left off
                // when PROCESSOR_ARCHITECTURE is empty.
                value = "GenuineIntel = " + value;

                var architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                if (!string.IsNullOrEmpty(architecture))
                    value = value + ("\t" + architecture);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(value))
                return false;

            value = value.Trim();
            return true;
        }

        /// <summary>レジストリからExcel.exeのパスを調べる</summary>
        string GetExcelPath()
        {
            string excelPath = string.Empty;
            // The unnamed default value of this App Paths key holds the full path of Excel.exe.
            string subKeyPath = @"Software\Microsoft\Windows\CurrentVersion\App Paths\Excel.exe";

            // An unreadable key yields an empty path, which GetExcelVersionInfo treats as Excel
            // not found.
            if (!RegistryUtils.CanReadKey(subKeyPath, AccessControlActions.View))
                return excelPath;

            using (RegistryKey localMachine = Registry.LocalMachine)
            using (RegistryKey subKey = localMachine.OpenSubKey(subKeyPath, false))
            {
                try
                {
                    if (subKey != null)
                    {
                        // GetValue with an empty name reads the key's default value.
                        object port = subKey.GetValue(string.Empty);
                        if (port != null)
                            excelPath = port.ToString();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, false);
                }
            }

            return excelPath;
        }

        /// <summary>Excel.exeを調べる</summary>
        FileVersionInfo GetExcelVersionInfo(out DateTime lastUpdateTimeUtc)
        {
            // MinValue is the sentinel for an unknown write time. GetExcelEditionAndOutDated
            // checks it both for the version 16 date test and for the suffix appended to the
            // edition text.
            lastUpdateTimeUtc = DateTime.MinValue;

            string fileName = GetExcelPath();
            if (String.IsNullOrWhiteSpace(fileName))
                return null;

            if (!File.Exists(fileName))
                return null;

            FileVersionInfo fileVersionInfo = null;

            try
            {
                // The write time is read first. If GetVersionInfo then throws, the caller still
                // gets a valid time together with a null version.
                lastUpdateTimeUtc = File.GetLastWriteTimeUtc(fileName);
                fileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }

            return fileVersionInfo;
        }

        /// <summary>Excelのエディション(Excel.exeをもとに)</summary>
        void GetExcelEditionAndOutDated(out string excelEdition, out string excelLinkUpdate, out string excelOutDated)
        {
            excelEdition = string.Empty;
            excelLinkUpdate = string.Empty;
            excelOutDated = string.Empty;

            var lastUpdateTimeUtc = DateTime.MinValue;
            // A null result fails the type test below, so the edition falls back to the version
            // that ExcelDnaUtil reports, without an outdated check.
            object fileVersionInfo = GetExcelVersionInfo(out lastUpdateTimeUtc);

            var bitType = Environment.Is64BitProcess ? "64-bit" : "32-bit";

            if (fileVersionInfo is FileVersionInfo)
            {
                // エディションを表示
                excelEdition = string.Format("Excel {0} (Read-Excel: {1}, {2})", (fileVersionInfo as FileVersionInfo).ProductMajorPart, (fileVersionInfo as FileVersionInfo).FileVersion, bitType);

                // アップデートまでは知ることができない。そのかわり版数と更新日から判断する
                var n = 0L;

                // Dropping the dots turns the version into one comparable number. For example,
                // "14.0.7015.1000" becomes 14070151000, which is below Excel14CurrentVersion, so
                // the version is flagged. If parsing fails, neither flag is set.
                if (DataParser.TryParseToInt64((fileVersionInfo as FileVersionInfo).FileVersion.Replace(".", string.Empty), out n, 0L))
                {
                    // Major versions other than 14, 15 and 16 are never flagged as outdated.
                    if (14 == (fileVersionInfo as FileVersionInfo).FileMajorPart)
                    {
                        if (n < Excel14CurrentVersion)
                        {
                            excelOutDated = Broadcast.AddIn.Properties.Resources.Translation_Ja_1039; // 更新必要
                            excelLinkUpdate = Broadcast.AddIn.Properties.Resources.Translation_Ja_1038; // なし(作業毎に更新)
                        }
                    }
                    else if (15 == (fileVersionInfo as FileVersionInfo).FileMajorPart)
                    {
                        if (n < Excel15CurrentVersion)
                        {
                            excelOutDated = Broadcast.AddIn.Properties.Resources.Translation_Ja_1039; // 更新必要
                            excelLinkUpdate = Broadcast.AddIn.Properties.Resources.Translation_Ja_1038; // なし(作業毎に更新)
                        }
                    }
                    else if (16 == (fileVersionInfo as FileVersionInfo).FileMajorPart)
                    {
                        // For version 16, the number alone is not enough. The build must be at or
                        // below the constant, the write time must be known, and that time must
                        // fall before the fixed cutoff.
                        if (n <= Excel16CurrentVersion && lastUpdateTimeUtc != DateTime.MinValue && lastUpdateTimeUtc < new DateTime(2018, 9, 12))
                        {
                            excelOutDated = Broadcast.AddIn.Properties.Resources.Translation_Ja_1039; // 更新必要
                            excelLinkUpdate = Broadcast.AddIn.Properties.Resources.Translation_Ja_1038; // なし(作業毎に更新)
                        }
                    }
                }
            }
            else
            {
                excelEdition = string.Format("Excel {0} ({1})", ExcelDnaUtil.ExcelVersion, bitType);
            }

            // The timestamp is appended whenever it was read, even on the fallback branch. It uses
            // DateTime's default formatting of the UTC value.
            if (lastUpdateTimeUtc != DateTime.MinValue)
                excelEdition += string.Format("／Excel Update:{0}", lastUpdateTimeUtc);
        }

        string GetAssemblyInfo()
        {
            // GetEntryAssembly is null when the process was not started by a managed executable,
            // and in that case this returns empty.
            var assembly = Assembly.GetEntryAssembly();

            if (assembly == null)
                return string.Empty;

            var assemblyName = assembly.GetName();
            if (assemblyName == null)
                return string.Empty;

            var fullname = assemblyName.Name;
            var version = assemblyName.Version;

            return string.Format("{0}({1}) {2}", fullname, version, assembly.ImageRuntimeVersion);
        }

        string GetFrameworkInfo()
        {
            // The try covers everything, so an exception part-way through keeps the lines already
            // written and appends the error, and the method still returns text.
            var sb = new StringBuilder();
            try
            {
                sb.AppendLine("CLR： " + Environment.Version.ToString());
                sb.AppendLine("==== 以下の情報をサポート依頼時に利用します。 ====");

                // The 32-bit registry view is opened explicitly, so the same NDP branch is read
                // from 32-bit and 64-bit processes. A missing key makes subKey null and throws,
                // which ends in the catch below.
                using (var subKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
                {
                    foreach (var keyName in subKey.GetSubKeyNames())
                    {
                        #region フレームワークのバージョン
                        // v4 is skipped because the second block reports v4 from its Full subkey
                        // via the Release value. Names not starting with "v" are not version keys.
                        if (keyName == "v4")
                            continue;

                        if (keyName.StartsWith("v") == false)
                            continue;

                        // "using var" disposes each version key at the end of its loop iteration.
                        using var smallSubKey = subKey.OpenSubKey(keyName);
                        var name = (string)smallSubKey.GetValue("Version", string.Empty);
                        var servicePack = smallSubKey.GetValue("SP", string.Empty).ToString();
                        var install = smallSubKey.GetValue("Install", string.Empty).ToString();

                        // A key without an Install value prints only its name and version. An
                        // Install value other than "1" prints nothing.
                        if (string.IsNullOrEmpty(install))
                            sb.AppendLine("Framework： " + keyName + "　" + name);
                        else if (install == "1")
                            sb.AppendLine("Framework： " + keyName + "　" + name + "　Service Pack：" + servicePack);

                        // A non-empty Version on the version key is taken as complete. Only keys
                        // with an empty Version, such as those split into child profiles, are
                        // walked further.
                        if (!string.IsNullOrEmpty(name))
                            continue;

                        foreach (var childName in smallSubKey.GetSubKeyNames())
                        {
                            using var childKey = smallSubKey.OpenSubKey(childName);
                            // When a child has no Version, servicePack keeps the value from the
                            // previous child or the parent key.
                            name = (string)childKey.GetValue("Version", string.Empty);
                            if (!string.IsNullOrEmpty(name))
                                servicePack = childKey.GetValue("SP", string.Empty).ToString();
                            install = childKey.GetValue("Install", string.Empty).ToString();

                            // A child without Install prints the parent key name, not the child
                            // name.
                            if (string.IsNullOrEmpty(install))
                                sb.AppendLine("Framework： " + keyName + "　" + name);
                            else if (!string.IsNullOrEmpty(servicePack) && install == "1")
                                sb.AppendLine("　  " + childName + "　" + name + "　Service Pack：" + servicePack);
                            else if (install == "1")
                                sb.AppendLine("　  " + childName + "　" + name);
                        }
                        #endregion
                    }
                }

                using (var subKeys = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    #region .NET Framework 4.5以降
                    if (subKeys == null || subKeys.GetValue("Release") == null)
                    {
                        sb.AppendLine(".NET Framework 4.5 or later is not detected");
                    }
                    else
                    {
                        // Release is stored as a registry DWORD, which is what allows the direct
                        // int cast.
                        var release = (int)subKeys.GetValue("Release");
                        var version = subKeys.GetValue("Version");

                        sb.Append("Release：" + release + "　");

                        // An explicit Version string wins over the table. Otherwise the thresholds
                        // are checked from highest to lowest, and the first match decides. For
                        // example, 461814 fails 528040 but meets 461808, giving 4.7.2.
                        if (version != null)
                            sb.AppendLine(version.ToString());
                        else if (release >= 528040)
                            sb.AppendLine(".NET Framework 4.8 or later");
                        else if (release >= 461808)
                            sb.AppendLine(".NET Framework 4.7.2");
                        else if (release >= 461308)
                            sb.AppendLine(".NET Framework 4.7.1");
                        else if (release >= 460798)
                            sb.AppendLine(".NET Framework 4.7");
                        else if (release >= 394802)
                            sb.AppendLine(".NET Framework 4.6.2");
                        else if (release >= 394254)
                            sb.AppendLine(".NET Framework 4.6.1");
                        else if (release >= 393295)
                            sb.AppendLine(".NET Framework 4.6");
                        else if (release >= 379893)
                            sb.AppendLine(".NET Framework 4.5.2");
                        else if (release >= 378675)
                            sb.AppendLine(".NET Framework 4.5.1");
                        else if (release >= 378389)
                            sb.AppendLine(".NET Framework 4.5");
                        else
                            sb.AppendLine("No .NET Framework 4.5 or later version detected");
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The marker line tells a support reader that the text after it is an exception
                // from this method rather than framework data.
                sb.AppendLine("getFrameworkInfo");
                sb.AppendLine(ex.ToString());
            }

            return sb.ToString();
        }
    }
}
