/*
 * Reads the downloaded update index XML and fills the shared UserUpdate.updateInfoList with at
 * most one UpdateInfo entry. The constructor builds the two item names looked for in the name
 * attribute of the root's child elements: one built from the current language id and one default
 * name. ParseXml prefers the language-specific element and otherwise falls back to the default
 * one. It hands the chosen element to ParseXmlItem, which copies its child values into the
 * UpdateInfo and derives executable and zip paths under the update directory. UserUpdate's
 * constructor must have created updateInfoList before ParseXml runs.
 */
using System;
using System.IO;
using System.Collections.Generic;

using DesktopAppWPF.Common;
using System.Text.RegularExpressions;

namespace DesktopAppWPF.Update
{
    /// <summary>
    /// Keys for itemnamelist; each maps to a name attribute value searched for in the index file.
    /// </summary>
    enum UPDATE_ITEMS
    {
        PCTOOLITEM,
        PCTOOLITEM_DEFAULT,
    }

    class UserParseXml
    {

        /// <summary>
        /// Filled once in the constructor; ParseXml reads both keys, so both entries must exist
        /// before parsing.
        /// </summary>
        public Dictionary<UPDATE_ITEMS, string> itemnamelist;
        public UserParseXml()
        {
            initmember();
 
        }

        void initmember()
        {
            try
            {
                itemnamelist = new Dictionary<UPDATE_ITEMS, string>();
                itemnamelist.Add(UPDATE_ITEMS.PCTOOLITEM, "PCTool_" + Constant.LANGUAGE_ID);
                itemnamelist.Add(UPDATE_ITEMS.PCTOOLITEM_DEFAULT, "PCTool_Default");
            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("ParseXml init exception {0}" + exp.ToString());
            }
        }

     
        /// <summary>
        /// Returns true when a language-specific or default element was found. A default element
        /// with an empty version still sets the flag without adding anything, so callers also check
        /// the list count. Any exception, including a load or parse error, is logged and the flag
        /// reached so far is returned.
        /// </summary>
        public bool ParseXml(string despath)
        {
            bool hasLanUpdate = false;
            try
            {
                // Cleared first so a failed or empty parse leaves no stale entry from an earlier
                // check.
                UserUpdate.updateInfoList.Clear();

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched during Load.
                doc.XmlResolver = null;
                doc.Load(despath);

                System.Xml.XmlElement root = doc.DocumentElement;
                if (root == null)
                {
                    MyDebug.WriteLine("root node is null");
                    return false;
                }

                // Held aside and only added after the loop, so the language-specific element wins
                // even when the default element comes first.
                UpdateInfo defaultInfo = new UpdateInfo();

                System.Xml.XmlNodeList productList = root.ChildNodes;
                foreach (System.Xml.XmlElement p in productList)
                {
                    if (p.GetAttribute("name") == this.itemnamelist[UPDATE_ITEMS.PCTOOLITEM])
                    {
                        hasLanUpdate = true;
                        UpdateInfo info = new UpdateInfo();
                        info.name = this.itemnamelist[UPDATE_ITEMS.PCTOOLITEM];
                        ParseXmlItem(p, info);
                        UserUpdate.updateInfoList.Add(info);
                        // Stops at the first language match; elements after it, including a later
                        // default element, are not read.
                        break;
                    }
                    else if (p.GetAttribute("name") == this.itemnamelist[UPDATE_ITEMS.PCTOOLITEM_DEFAULT])
                    {
                        hasLanUpdate = true;
                        defaultInfo.name = this.itemnamelist[UPDATE_ITEMS.PCTOOLITEM_DEFAULT];
                        ParseXmlItem(p, defaultInfo);
                    }  
                }

                // The default entry is used only if no language entry was added and its version
                // text is non-empty.
                if (UserUpdate.updateInfoList.Count < 1 && !string.IsNullOrEmpty(defaultInfo.version))
                {
                    UserUpdate.updateInfoList.Add(defaultInfo);
                    hasLanUpdate = true;
                }

            }
            catch (Exception exp)
            {
                MyDebug.WriteLine("***ParseXml exception {0}" + exp.ToString());
            }
            return hasLanUpdate;
        }

        /// <summary>
        /// Copies known child elements into info; unknown child names are ignored. A description
        /// whose l_id equals the current language id wins; one with l_id 1033 is kept in eng_des
        /// and used only if no language description was set.
        /// </summary>
        void ParseXmlItem(System.Xml.XmlElement tagitem, UpdateInfo info)
        {
            System.Xml.XmlNodeList prop = tagitem.ChildNodes;
            string eng_des = "";
            foreach (System.Xml.XmlElement v in prop)
            {
                if (v.Name == "description" && v.GetAttribute("l_id").Equals(Constant.LANGUAGE_ID))
                {
                    info.description = v.InnerText.Trim();
                }
                else if (v.Name == "description" && v.GetAttribute("l_id").Equals("1033"))
                {
                    eng_des = v.InnerText.Trim();
                }
                else if (v.Name == "version")
                {
                    info.version = v.InnerText.Trim();
                    if (!string.IsNullOrEmpty(info.version))
                    {
                        // A leading V or v is stripped before parsing, e.g. "V1.2.3" becomes
                        // Version 1.2.3; the continue skips the plain parse below, which handles
                        // text like "1.2.3" directly.
                        char c = info.version[0];
                        if (string.Compare(c.ToString(), "V", true) == 0)
                        {
                            info.ver = new Version(info.version.Remove(0, 1));
                            continue;
                        }
                    }
                    info.ver = new Version(info.version);
                }
                else if (v.Name == "size")
                {
                    // Non-numeric size text throws here and ends ParseXml through its catch.
                    info.size = Convert.ToInt32(v.InnerText.Trim());
                }
                else if (v.Name == "zip-path")
                {
                    info.zip_path = v.InnerText.Trim();
                }
                else if (v.Name == "execute")
                {
                    info.execute = v.InnerText.Trim();
                    if (!string.IsNullOrEmpty(info.execute))
                    {
                        // Text before the first %% is the executable and text after it is the
                        // argument; e.g. "setup.exe%%/S" gives exePath <update dir>\setup.exe and
                        // exeArg "/S". Parts after a second %% are dropped.
                        string[] subExe = Regex.Split(info.execute, "%%", RegexOptions.IgnoreCase);
                        if (subExe.Length > 1)
                        {
                            info.exePath = Path.Combine(Constant.UPDATE_DIR_PATH, subExe[0]);
                            info.exeArg = subExe[1];
                        }
                        else
                        {
                            // Without an argument part, .exe is appended unless the combined path
                            // already contains it, so "setup" becomes <update dir>\setup.exe.
                            info.exePath = Path.Combine(Constant.UPDATE_DIR_PATH, info.execute);
                            if (info.exePath.Contains(".exe") == false)
                                info.exePath +=  ".exe";
                        }
                    }
                    else
                    {
                        // An empty execute element falls back to a fixed setup executable name in
                        // the update directory.
                        info.exePath = Path.Combine(Constant.UPDATE_DIR_PATH, "MelriTecSetup.exe");
                    }
                }
             }

            if (string.IsNullOrEmpty(info.description) && !string.IsNullOrEmpty(eng_des))
            {
                info.description = eng_des;
            }

            // The zip name ends with "_" plus the parsed version, e.g. name PCTool_Default and ver
            // 1.2.3 gives <prefix>PCTool_Default_1.2.3.zip. setupZipSavePathHead is the same path
            // up to that underscore, which IsDownloadZipExist strips to recover the version. With
            // no version element, ver is null and adds nothing to the name.
            info.setupZipSavePath = Path.Combine(Constant.UPDATE_DIR_PATH, "BRIVERIA" + info.name + "_" + info.ver +".zip");
            info.setupZipSavePathHead = Path.Combine(Constant.UPDATE_DIR_PATH, "BRIVERIA" + info.name + "_");
        }


    }
}
