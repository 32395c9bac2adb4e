/*
 * Reads and writes key=value settings in a UTF-8 INI file by parsing its lines directly.
 * ReadString returns the value of the first matching key inside the named section, and ReadDouble
 * and ReadInt parse that result, falling back to 0. WriteIniString rewrites the whole file with
 * one line replaced or added. Section and key names match case-insensitively. Failures are shown
 * in a MessageBox instead of being thrown, and both reading and writing require the file to exist
 * already.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace EllaLix
{
    internal class IniHelper
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Returns the trimmed text after the first '=' of the first matching key in the section,
        /// with any quotes kept; for example, a line "  Baud = 9600 " under "[Port]" gives "9600".
        /// NoText is returned when the file, section or key is missing or reading fails.
        /// </summary>
        public static string ReadString(string iniFilePath, string Section, string Key, string NoText = "")
        {
            try
            {
                if (!File.Exists(iniFilePath))
                {
                    MessageBox.Show("配置文件不存在: " + iniFilePath);
                    return NoText;
                }
                
                // 手动解析INI文件
                try
                {
                    string[] lines = File.ReadAllLines(iniFilePath, Encoding.UTF8);
                    // Stays false until a header names the target section, so lines before the
                    // first header are never matched.
                    bool inTargetSection = false;
                    
                    foreach (string line in lines)
                    {
                        string trimmedLine = line.Trim();
                        
                        // 检查是否是节标记
                        if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                        {
                            string currentSection = trimmedLine.Substring(1, trimmedLine.Length - 2);
                            // Every header resets the flag, so the next section with another name
                            // ends the search region and a repeated target header starts it again.
                            inTargetSection = currentSection.Equals(Section, StringComparison.OrdinalIgnoreCase);
                            continue;
                        }
                        
                        // 如果在目标节中，检查键值对
                        if (inTargetSection)
                        {
                            int equalIndex = trimmedLine.IndexOf('=');
                            // The check is greater than zero rather than not negative, so lines
                            // without '=' and lines starting with '=' (an empty key) are skipped.
                            if (equalIndex > 0)
                            {
                                string iniKey = trimmedLine.Substring(0, equalIndex).Trim();
                                if (iniKey.Equals(Key, StringComparison.OrdinalIgnoreCase))
                                {
                                    string value = trimmedLine.Substring(equalIndex + 1).Trim();
                                    return value;
                                }
                            }
                        }
                    }
                    
                    // 如果没有找到，返回默认值
                    return NoText;
                }
                catch (Exception readEx)
                {
                    MessageBox.Show("读取配置文件失败: " + readEx.Message + "\n文件路径: " + iniFilePath);
                    return NoText;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取配置文件时发生错误: " + ex.Message);
                return NoText;
            }
        }

        /// <summary>
        /// The default is parsed too: if the key is missing and NoText is "1.5", the result is 1.5,
        /// while the empty default or text such as "abc" gives 0. double.TryParse follows the
        /// current culture, so the decimal separator it accepts depends on system settings.
        /// </summary>
        public static double ReadDouble(string iniFilePath, string Section, string Key, string NoText = "")
        {
            try
            {
                string value = ReadString(iniFilePath, Section, Key, NoText);
                return double.TryParse(value, out double result) ? result : 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取Double值失败: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Works the same way as ReadDouble but uses int.TryParse, so a decimal such as "3.5" or a
        /// number beyond the Int32 range also yields 0.
        /// </summary>
        public static int ReadInt(string iniFilePath, string Section, string Key, string NoText = "")
        {
            try
            {
                string value = ReadString(iniFilePath, Section, Key, NoText);
                return int.TryParse(value, out int result) ? result : 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取Int值失败: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns true only after the file has been written back. The whole file is read, changed
        /// in memory and rewritten, so only the matched line changes and every other line keeps the
        /// text it was read with.
        /// </summary>
        public static bool WriteIniString(string iniFilePath, string Section, string Key, string Value)
        {
            try
            {
                if (!File.Exists(iniFilePath))
                {
                    MessageBox.Show("配置文件不存在: " + iniFilePath);
                    return false;
                }

                // 直接读取所有行，然后修改
                try
                {
                    string[] lines = File.ReadAllLines(iniFilePath, Encoding.UTF8);
                    
                    bool inTargetSection = false;
                    bool keyFound = false;
                    
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // The trimmed copy is only used for matching, so lines that are not
                        // replaced keep their original spacing in the array.
                        string line = lines[i].Trim();
                        
                        // 检查是否是节标记
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            string currentSection = line.Substring(1, line.Length - 2);
                            inTargetSection = currentSection.Equals(Section, StringComparison.OrdinalIgnoreCase);
                            continue;
                        }
                        
                        // 如果在目标节中，检查键
                        if (inTargetSection)
                        {
                            int equalIndex = line.IndexOf('=');
                            if (equalIndex > 0)
                            {
                                string iniKey = line.Substring(0, equalIndex).Trim();
                                // The new line uses the caller's Key spelling and has no spaces
                                // around '=', so Key "baud" written over "Baud = 9600" becomes
                                // "baud=115200".
                                if (iniKey.Equals(Key, StringComparison.OrdinalIgnoreCase))
                                {
                                    // 直接写入原始值（包括引号），不要添加任何引号
                                    lines[i] = Key + "=" + Value;
                                    keyFound = true;
                                    // Stops at the first match, so any later duplicate of the key
                                    // is left as it is.
                                    break;
                                }
                            }
                        }
                    }
                    
                    // 如果没有找到键，在文件末尾添加
                    if (!keyFound)
                    {
                        List<string> newLines = new List<string>(lines);
                        
                        // After a full loop this flag reflects the last header in the file. If it
                        // is true, the target section is the final one and the key is appended
                        // under it; otherwise a new header is appended first.
                        if (!inTargetSection)
                        {
                            // 在文件末尾添加新节
                            newLines.Add("[" + Section + "]");
                        }
                        
                        // 直接写入原始值
                        newLines.Add(Key + "=" + Value);
                        // Replacing the array means the single write below covers both the replace
                        // case and the append case.
                        lines = newLines.ToArray();
                    }
                    
                    // 写入文件，使用UTF8无BOM编码
                    File.WriteAllLines(iniFilePath, lines, new UTF8Encoding(false));
                    return true;
                }
                catch (Exception writeEx)
                {
                    MessageBox.Show("写入配置文件失败: " + writeEx.Message + "\n文件路径: " + iniFilePath);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("写入配置文件时发生错误: " + ex.Message);
                return false;
            }
        }
    }
}
