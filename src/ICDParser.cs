/*
 * Loads an IEC 61850 SCL document into an XmlDocument from a file or a string, picks one IED in
 * it, and copies that IED's addresses, data sets, report control blocks and GOOSE control blocks
 * into in-memory lists that the rest of the program edits through index-based getters and setters.
 * ParseSCL has to run first. It binds the scl prefix and chooses FIEDName, asking the user through
 * a form when several IEDs match, and only then fills the lists, because each reader looks up its
 * nodes by that name. Before saving, the Update methods write the lists back into the same
 * XmlDocument: they rebuild DataSet elements from scratch and patch attributes of existing
 * ReportControl, GSEControl and address elements. Helpers convert IP and MAC text to packed
 * integers and back, resolve FCDA references against DataTypeTemplates, feed a WinForms data-set
 * editor with a tree of the model, and collect subscribable GOOSE inputs from the other IEDs in
 * the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

// Класс разбирает файл со вторичными именами в формате .ICD.
// Класс генерирует разобранный файл после внесенных изменений.

namespace CBMCfg
{
    /// <summary>
    /// Holds one parsed SCL document together with the editable state of its selected IED. Every
    /// public edit goes to the lists and reaches the XML only when UpdateDocument, SaveFile,
    /// SaveToString or SaveToList runs.
    /// </summary>
    internal class ICDParser
    {
        /// <summary>
        /// Namespace URI bound to the prefix scl for every XPath query and passed to CreateElement,
        /// so elements added on save carry the same namespace as those that were read. Without this
        /// binding, queries would find nothing in a namespaced SCL file.
        /// </summary>
        private const string SCLNamespacePath = @"http://www.iec.ch/61850/2003/SCL";
        /// <summary>
        /// Upper bound on FDatasets. AddDataset and CopyDataset refuse to grow past it,
        /// ConfigureWithFile stops adding at it, and UpdateDSConfig writes 32 minus the current
        /// count as the DynDataSet max.
        /// </summary>
        public const int MAX_DATASET_COUNT = 32;
        public const int MAX_DATASET_ELEMENTS_COUNT = 100;

        /// <summary>
        /// Holds only the file name part of the loaded path, and is empty when the document came
        /// from a string. It is stamped into every entry that GetExtRefConfig returns.
        /// </summary>
        private string FFileName;                                   // Имя файла
        /// <summary>
        /// Name of the selected IED. An empty value makes GetIEDNode and GetConnAPNode fall back to
        /// the first IED and the first ConnectedAP of the document.
        /// </summary>
        private string FIEDName;                                    // Выбранный IED
        /// <summary>
        /// Type attribute of the selected IED, or the requested type when no IED matched.
        /// ConfigureWithFile passes it on so that a second file is filtered to the same type.
        /// </summary>
        private string FDeviceType;                                 // Тип выбранного устройства
        /// <summary>
        /// Data sets of the selected IED. sLDName holds the LDevice inst, and sName holds the LN
        /// name and the data set name joined by '$', e.g. LLN0$DS1.
        /// </summary>
        private List<TDatasetConfig> FDatasets;                     // Коллекция доступных MMS-dataset
        /// <summary>
        /// Report control blocks, matched to their XML elements by sName together with sLocation.
        /// sLocation is the LDevice inst, a slash, and then prefix plus lnClass plus inst of the
        /// owning LN.
        /// </summary>
        private List<TRCBConfig> FRCBs;                             // Коллекция доступных RCB
        /// <summary>
        /// GOOSE control blocks of the selected IED. Only those under LN0 are read, so sLocation is
        /// always the LDevice inst followed by /LLN0.
        /// </summary>
        private List<TGCBConfig> FGCBs;                             // Коллекция доступных GCB
        /// <summary>
        /// Reused by GetExtRefConfig, which clears it on each call and returns this same list
        /// object.
        /// </summary>
        private List<TExtRefConfig> FExtRefs;                       // Коллекция доступных Ext Refs
        /// <summary>
        /// IP addresses, as dotted text, of the other IEDs in the file whose AccessPoint has clock
        /// set to true. Filled once in ParseSCL.
        /// </summary>
        private List<String> FSntpServers;                          // Коллекция доступных серверов SNTP
        /// <summary>
        /// The loaded SCL document. It is null until the path constructor or FromString loads it,
        /// and every Update method edits it in place.
        /// </summary>
        private XmlDocument doc;                                    // XML документ
        /// <summary>
        /// Binds the scl prefix. It is rebuilt in ParseSCL because it has to be tied to the
        /// NameTable of the current doc.
        /// </summary>
        private XmlNamespaceManager nsmngr;                         // Менеджер пространств имен для обработки путей
        /// <summary>
        /// IPv4 values packed with the first octet in the high byte, as IPFromString returns them.
        /// FSNTPAddress is set and read only through SNTPAddress; none of the parsing steps fills
        /// it.
        /// </summary>
        private UInt32 FIPAddress, FIPMask, FGWAddress, FSNTPAddress;

        /// <summary>
        /// Leaves doc and all lists null. FromString must be called before any getter, because the
        /// list accessors dereference the lists without a check; the save methods only test doc.
        /// </summary>
        public ICDParser()
        {
        }

        /// <summary>
        /// Loads the SCL file and parses it at once. aType limits IED selection to IEDs of that
        /// type, and an empty string accepts all. XmlDocument.Load throws on a missing or malformed
        /// file.
        /// </summary>
        public ICDParser(string aPath, string aType="")
        {
            doc = new XmlDocument();
            doc.Load(aPath);
            FFileName = Path.GetFileName(aPath);
            this.ParseSCL(aType);
        }

        /// <summary>
        /// Replaces whatever was loaded before with the given XML text and reparses it. FFileName
        /// is cleared because there is no file behind the text.
        /// </summary>
        public void FromString(string aContents, string aType="")
        {
            doc = new XmlDocument();
            doc.LoadXml(aContents);
            FFileName = "";
            this.ParseSCL(aType);
        }

        // Считать необходимые для процесса конфигурирования из XML документа

        private void ParseSCL(string aType="")
        {
            // The namespace manager is built first because every later step queries through the
            // scl prefix. The lists are recreated so that a second FromString starts empty.
            nsmngr = new XmlNamespaceManager(doc.NameTable);
            nsmngr.AddNamespace("scl", SCLNamespacePath);
            FDatasets = new List<TDatasetConfig>();
            FRCBs = new List<TRCBConfig>();
            FGCBs = new List<TGCBConfig>();
            FExtRefs = new List<TExtRefConfig>();
            FSntpServers = new List<string>();
            // The IED is chosen before anything else, since each reader below looks up its nodes
            // by FIEDName. If no IED is chosen, the empty name makes the readers use the first IED
            // and the first ConnectedAP of the document.
            GetIEDName(aType);
            GetAddresses(FIEDName);
            GetDSConfig(FIEDName);
            GetRCBConfig(FIEDName);
            GetGCBConfig(FIEDName);
            GetSNTPServers(FIEDName);
        }

        /// <summary>
        /// Setting the name immediately renames, in the document, the ConnectedAP and IED that
        /// carry the old name, so later lookups by the new FIEDName still find them. No syntax
        /// check happens here; CheckIEDName is separate.
        /// </summary>
        public string IEDName   // Выбранный прибор
        {
            get
            {
                return FIEDName;
            }
            set
            {
                string sOldName = FIEDName;
                FIEDName = value;
                this.UpdateIEDName(sOldName);
            }
        }

        /// <summary>
        /// Read-only; GetIEDName sets it during parsing.
        /// </summary>
        public string DeviceType    // Тип выбранного прибора
        {
            get
            {
                return FDeviceType;
            }
        }

        /// <summary>
        /// Replaces the RCB at index i; an index at or past the count throws
        /// IndexOutOfRangeException. UpdateRCBConfig finds the XML element by sName and sLocation,
        /// so an entry whose name or location is changed here is no longer written back to any
        /// element.
        /// </summary>
        public void SetRCB(int i, TRCBConfig value)     // Записать конфиг. RCB
        {
            if (i < FRCBs.Count)
            {
                FRCBs[i] = value;
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public int GetRCBCount()
        {
            return FRCBs.Count;
        }

        /// <summary>
        /// Returns the RCB at index i. An i beyond the last index throws IndexOutOfRangeException.
        /// </summary>
        public TRCBConfig GetRCB(int i)     // Получить конфиг. RCB по индексу
        {
            if (i > FRCBs.Count - 1)
            {
                throw new IndexOutOfRangeException();
            }
            return FRCBs[i];
        }

        /// <summary>
        /// Same contract as SetRCB, for GOOSE control blocks. UpdateGCBConfig writes the new values
        /// back, matching by sName and sLocation, so changing those two fields detaches the entry
        /// from its XML element.
        /// </summary>
        public void SetGCB(int i, TGCBConfig value)     // Записать конфиг. GCB
        {
            if (i < FGCBs.Count)
            {
                FGCBs[i] = value;
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public int GetGCBCount()
        {
            return FGCBs.Count;
        }

        /// <summary>
        /// Returns the GCB at index i, throwing IndexOutOfRangeException when i is past the end.
        /// </summary>
        public TGCBConfig GetGCB(int i)     // Получить конфиг. GCB по индексу
        {
            if (i > FGCBs.Count - 1)
            {
                throw new IndexOutOfRangeException();
            }
            return FGCBs[i];
        }

        public int GetDatasetCount()
        {
            return FDatasets.Count;
        }

        /// <summary>
        /// Returns the full reference LD/LN$name, e.g. LD0/LLN0$DS1. It returns an empty string
        /// when the index is out of range or the data set has no elements, so empty data sets never
        /// count as existing in DatasetExists.
        /// </summary>
        public string GetDSName(int index)      // Имя MMS-DataSet по индексу
        {
            string lResult;

            lResult = "";

            if ((index < FDatasets.Count) && index >= 0)
            {
                if ((FDatasets[index].aElements != null) && (FDatasets[index].aElements.Count > 0))
                {
                    lResult = FDatasets[index].sLDName + "/" + FDatasets[index].sName;
                }
            }

            return lResult;
        }

        /// <summary>
        /// Returns a copy of the data set at the given index. A negative or too large index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public TDatasetConfig GetDataset(int index)     // Считать один dataset
        {
            TDatasetConfig lResult;

            if ((index < FDatasets.Count) && index >= 0)
            {
                lResult = FDatasets[index];
                // TDatasetConfig is a struct, so the assignment above copied its fields, but
                // aElements still points at the stored list. A new List gives the caller a
                // separate element list to edit without touching FDatasets.
                lResult.aElements = new List<TFCDADesc>(FDatasets[index].aElements);
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
            return lResult;
        }

        /// <summary>
        /// Appends the data set only when no stored one has the same sName. The check ignores
        /// sLDName, so equal LN$name values in different LDevices count as duplicates. A duplicate
        /// returns false with no change, and this method does not test MAX_DATASET_COUNT.
        /// </summary>
        public bool AddDataset(TDatasetConfig ds)   // Добавить один dataset
        {
            if (this.GetDatasetIdxByName(ds.sName) == -1)
            {
                FDatasets.Add(ds);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search by sName alone; returns the first match or -1.
        /// </summary>
        public int GetDatasetIdxByName(string sName)    // Получить индекс datasets по имени
        {
            for (int i = 0; i < FDatasets.Count; i++)
            {
                if (FDatasets[i].sName == sName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Overwrites the data set at the index with no name or size check. Out-of-range indexes
        /// throw IndexOutOfRangeException.
        /// </summary>
        public void SetDataset(int index, TDatasetConfig val)   // Перезаписать один dataset
        {
            if ((index < FDatasets.Count) && index >= 0)
            {
                FDatasets[index] = val;
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes every in-memory list back into doc without saving it. UpdateIEDName receives the
        /// current name, so it finds the nodes the IEDName setter already renamed and sets the same
        /// value again. Does nothing before a document is loaded.
        /// </summary>
        public void UpdateDocument()
        {
            if (doc != null)
            {
                this.UpdateIEDName(FIEDName);
                this.UpdateAddresses();
                this.UpdateGCBConfig();
                this.UpdateRCBConfig();
                this.UpdateDSConfig();
            }
        }

        /// <summary>
        /// Writes the lists into doc, then saves it indented to aPath. The using block closes the
        /// file even when saving throws.
        /// </summary>
        public void SaveFile(string aPath)   // Сохранить на диск
        {
            if (doc != null)
            {
                UpdateIEDName(FIEDName);
                UpdateAddresses();
                UpdateRCBConfig();
                UpdateDSConfig();
                UpdateGCBConfig();
                using (XmlTextWriter writer = new XmlTextWriter(aPath, null))
                {
                    writer.Formatting = Formatting.Indented;
                    doc.Save(writer);
                }
            }
        }

        /// <summary>
        /// Serializes to UTF-8 text with one-space indents and bare \n line ends, after the same
        /// write-back as SaveFile. Returns an empty string when no document is loaded.
        /// </summary>
        public string SaveToString()    // Сохранить в строку
        {
            if (doc != null)
            {
                MemoryStream ms = new MemoryStream();

                var settings = new XmlWriterSettings { Indent = true, IndentChars = " ", NewLineChars = "\n", NewLineHandling = NewLineHandling.Replace };
                // UTF8Encoding(false) writes no byte-order mark, so the decoded string does not
                // begin with an invisible BOM character.
                settings.Encoding = new UTF8Encoding(false);

                this.UpdateIEDName(FIEDName);
                this.UpdateAddresses();
                this.UpdateRCBConfig();
                this.UpdateDSConfig();
                this.UpdateGCBConfig();
                using (var writer = XmlWriter.Create(ms, settings))
                {
                    doc.Save(writer);
                }
                // The bytes are read only after the using block, because disposing the writer has
                // by then flushed everything into the stream.
                return Encoding.UTF8.GetString(ms.ToArray());
            }

            return "";
        }

        /// <summary>
        /// Splits SaveToString on \n, which works because the writer settings force \n as the only
        /// line break. Returns null, not an empty list, when no document is loaded.
        /// </summary>
        public List<string> SaveToList()  // Сохранить в список строк
        {
            List<string> lResult = null;

            if (doc != null)
            {
                lResult = new List<string>(this.SaveToString().Split('\n'));
            }
            return lResult;
        }

        //  ------------------- Обновление значений в дереве ------------------------

        private void UpdateIEDName(string sOldName)    // Обновить имя выбранного IED
        {
            XmlNode node;

            // The ConnectedAP and the IED that still carry the selected IED's name (sOldName) are
            // renamed; an empty name stands for the first of each, as in GetConnAPNode.
            node = GetConnAPNode(sOldName);
            if (node != null)
            {
                ((XmlElement)node).SetAttribute("iedName", FIEDName);
            }
            node = GetIEDNode(sOldName);
            if (node != null)
            {
                ((XmlElement)node).SetAttribute("name", FIEDName);
            }
        }

        /// <summary>
        /// Sets the text of the Val under DOI doname and DAI daname inside lnnode. It stops after
        /// the first Val it writes. When no such DOI, DAI or Val exists, the document is left
        /// unchanged; nothing is created.
        /// </summary>
        private void UpdateValue(XmlNode lnnode, string doname, string daname, string val)
        {
            foreach (XmlNode DOInode in lnnode.SelectNodes("./scl:DOI", nsmngr))
            {
                if (((XmlElement)DOInode).GetAttribute("name") == doname)
                {
                    foreach (XmlNode DAInode in DOInode.SelectNodes("./scl:DAI", nsmngr))
                    {
                        if (((XmlElement)DAInode).GetAttribute("name") == daname)
                        {
                            XmlNode instValnode = DAInode.SelectSingleNode("./scl:Val", nsmngr);
                            if (instValnode != null)
                            {
                                instValnode.InnerText = val;
                                return;
                            }
                        }
                    }
                }
            }
        }

        //  ------------------- Разбор конфигурации ---------------------------------

        private void GetIEDName(string aType="")    // Получить IED
        {
            // Each candidate is stored as its name plus ' Type:' plus its type, and the chosen
            // entry is split back. For IED1 Type:XYZ, NextTextField on ' ' gives IED1 and leaves
            // Type:XYZ; then splitting on ':' leaves XYZ as the device type.
            List<string> lIEDNames;
            string val, lType;

            lIEDNames = new List<string>();
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("./scl:IED", nsmngr)) // Фильтр по типу ед. учета
            {
                val = ((XmlElement)node).GetAttribute("name");
                lType = ((XmlElement)node).GetAttribute("type");
                // An empty aType accepts every IED; otherwise only IEDs whose type attribute
                // equals it exactly are kept.
                if (lType == aType || aType == "")
                {
                    val += " Type:" + lType;
                    lIEDNames.Add(val);
                }
            }
            switch (lIEDNames.Count)
            {
                // With no candidate, the name stays empty and the requested type is kept.
                // ConfigureWithFile reads that type to tell "no IED of this type" (-1) from "empty
                // filter" (-2).
                case 0:                                     // Список пуст
                    {
                        FIEDName = "";
                        FDeviceType = aType;
                        break;
                    }
                // A single candidate is taken without asking the user.
                case 1:
                    {
                        val = lIEDNames[0];
                        FIEDName = NextTextField(ref val, ' ');
                        NextTextField(ref val, ':');
                        FDeviceType = val;
                        break;
                    }
                default:                                       // Окно выбора
                    {
                        IEDSelectionForm lform;
                        int lResult;

                        lform = new IEDSelectionForm();
                        for (int i = 0; i < lIEDNames.Count; i++)
                        {
                            lform.AddIED(lIEDNames[i]);
                        }

                        // The result is used directly as an index into lIEDNames. The value -1
                        // leaves both name and type empty, which ConfigureWithFile reports as -2.
                        lResult = lform.SelectIED();

                        if (lResult != -1)
                        {
                            val = lIEDNames[lResult];
                            this.FIEDName = NextTextField(ref val, ' ');
                            NextTextField(ref val, ':');
                            this.FDeviceType = val;
                        }
                        else
                        {
                            this.FIEDName = "";
                            this.FDeviceType = "";
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the first ConnectedAP, across all SubNetworks in document order, whose iedName
        /// equals sIEDName. With an empty name it returns simply the first ConnectedAP; it returns
        /// null when none exists.
        /// </summary>
        private XmlNode GetConnAPNode(string sIEDName)      // Получить ConnectedAP
        {
            XmlNodeList lConnAPs;
            XmlNode lResult;

            lConnAPs = doc.DocumentElement.SelectNodes("./scl:Communication/scl:SubNetwork/scl:ConnectedAP", nsmngr);
            lResult = null;
            if (sIEDName == "")
            {
                if (lConnAPs.Count > 0)
                {
                    lResult = lConnAPs.Item(0);
                }
            }
            else
            {
                foreach (XmlNode node in lConnAPs)
                {
                    if (sIEDName == ((XmlElement)node).GetAttribute("iedName"))
                    {
                        lResult = node;
                        break;
                    }
                }
            }
            return lResult;
        }

        /// <summary>
        /// Collects the IPs of IEDs that have clock='true' on an AccessPoint, skipping the selected
        /// IED itself. An empty argument falls back to FIEDName.
        /// </summary>
        private void GetSNTPServers(string sIEDName = "")   // Получить список SNTP серверов
        {
            XmlNode connAPNode;

            if (sIEDName == "")
            {
                sIEDName = FIEDName;
            }
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("./scl:IED[scl:AccessPoint/@clock = 'true']", nsmngr))
            {
                string val;
                XmlNode lnode;

                val = ((XmlElement)node).GetAttribute("name");
                if (val != sIEDName)
                {
                    // The IP comes from the first ConnectedAP carrying that IED's name, not from
                    // the AccessPoint that has the clock flag.
                    connAPNode = GetConnAPNode(val);
                    if (connAPNode != null)
                    {
                        lnode = connAPNode.SelectSingleNode("./scl:Address/scl:P[@type = 'IP']", nsmngr);
                        if (lnode != null)
                        {
                            val = IPToString(IPFromString(((XmlElement)lnode).InnerText));
                            this.FSntpServers.Add(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the IP, subnet mask and gateway of the IED's ConnectedAP into the packed fields.
        /// Other P types are ignored, and a missing P leaves its field at its current value, which
        /// is 0 after construction.
        /// </summary>
        private void GetAddresses(string sIEDName = "")  // Получить адреса
        {
            XmlNode connAPNode, subnetnode;

            // Only the existence of some SubNetwork is checked here; GetConnAPNode then searches
            // all SubNetworks.
            subnetnode = doc.DocumentElement.SelectSingleNode("./scl:Communication/scl:SubNetwork", nsmngr);
            if (subnetnode != null)
            {
                connAPNode = GetConnAPNode(sIEDName);
                if (connAPNode != null)
                {
                    foreach (XmlNode node in connAPNode.SelectNodes("./scl:Address/scl:P", nsmngr))
                    {
                        string val;

                        val = ((XmlElement)node).GetAttribute("type");
                        if (val == "IP")
                        {
                            this.FIPAddress = IPFromString(((XmlElement)node).InnerText);
                        }
                        else if (val == "IP-SUBNET")
                        {
                            this.FIPMask = IPFromString(((XmlElement)node).InnerText);
                        }
                        else if (val == "IP-GATEWAY")
                        {
                            this.FGWAddress = IPFromString(((XmlElement)node).InnerText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formats the low 48 bits as six two-digit upper-case hex bytes, most significant first.
        /// 0x010CCD010001 gives 01-0C-CD-01-00-01, or 01:0C:CD:01:00:01 with sep ':'. Bits above 48
        /// are dropped.
        /// </summary>
        public static string MACToString(UInt64 nMAC, char sep='-')     // MAC адрес в строку
        {
            string lResult;

            lResult = "{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}";
            // The separator is swapped in the format pattern rather than in the output, so the hex
            // digits themselves are never touched.
            if (sep != '-')
            {
                lResult = lResult.Replace('-', sep);
            }
            return string.Format(lResult,
                (nMAC >> 5 * 8) & 255, (nMAC >> 4 * 8) & 255, (nMAC >> 3 * 8) & 255,
                (nMAC >> 2 * 8) & 255, (nMAC >> 1 * 8) & 255, (nMAC >> 0 * 8) & 255
            );
        }

        /// <summary>
        /// Parses hex digits of either case into an int; for example, 1a gives 1 and then (1
        /// &lt;&lt; 4) | 10 = 26. Any other character, including a space or an 0x prefix, returns
        /// nDefault, and an empty string returns 0. More than eight digits shift the earliest ones
        /// out of the 32-bit result.
        /// </summary>
        private static int HexStrToIntDef(string sText, int nDefault)   // Hex-строка в число
        {
            int nResult;

            nResult = 0;
            sText = sText.ToUpper();
            for (int i = 0; i < sText.Length; i++)
            {
                byte val;

                switch (sText[i])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        {
                            val = (byte)(sText[i] - '0');
                            break;
                        }
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                        {
                            val = (byte)(sText[i] - 'A' + 10);
                            break;
                        }
                    default:
                        {
                            return nDefault;
                        }
                }
                nResult = (nResult << 4) | val;
            }

            return nResult;
        }

        /// <summary>
        /// Builds the 48-bit value from six sep-separated hex fields, shifting the result left one
        /// byte before ORing in each next field: 01-0C-CD-01-00-01 gives 0x010CCD010001. Missing
        /// fields read as empty and add 0, and a field that is not hex also adds 0.
        /// </summary>
        public static UInt64 MACFromString(string sMAC, char sep='-') // MAC адрес из строки
        {
            string val;
            UInt64 lResult;

            val = NextTextField(ref sMAC, sep);
            lResult = (UInt64)HexStrToIntDef(val, 0) << 8;

            val = NextTextField(ref sMAC, sep);
            lResult = (lResult | (UInt64)HexStrToIntDef(val, 0)) << 8;

            val = NextTextField(ref sMAC, sep);
            lResult = (lResult | (UInt64)HexStrToIntDef(val, 0)) << 8;

            val = NextTextField(ref sMAC, sep);
            lResult = (lResult | (UInt64)HexStrToIntDef(val, 0)) << 8;

            val = NextTextField(ref sMAC, sep);
            lResult = (lResult | (UInt64)HexStrToIntDef(val, 0)) << 8;

            val = NextTextField(ref sMAC, sep);
            lResult = lResult | (UInt64)HexStrToIntDef(val, 0);
            return lResult;
        }

        /// <summary>
        /// Fixed-width upper-case hex: 10 with len 4 gives 000A. A value wider than len is printed
        /// in full.
        /// </summary>
        string NumberToHexString(UInt32 num, int len)
        {
            return String.Format("{0:X" + len.ToString() + "}", num);
        }

        /// <summary>
        /// Inverse of NumberToHexString. Bad text yields 0, because 0 is the default passed on.
        /// </summary>
        UInt32 NumberFromHexString(string num)
        {
            return (UInt32)HexStrToIntDef(num, 0);
        }

        /// <summary>
        /// Returns def for null, empty or non-decimal text. int.TryParse is used, so no parse
        /// exception escapes.
        /// </summary>
        public static int StrToIntDef (string v, int def)
        {
            int result = def;
            if (int.TryParse(v, out result))
            {
                return result;
            } else {
                return def;
            }
        }

        public static UInt32 IPFromString(string sVal)  // IP из строки
        {
            return (UInt32)(((StrToIntDef(NextTextField(ref sVal, '.'), 0) << 8 |
                StrToIntDef(NextTextField(ref sVal, '.'), 0)) << 8 |
                StrToIntDef(NextTextField(ref sVal, '.'), 0)) << 8 |
                StrToIntDef(NextTextField(ref sVal, '.'), 0));
        }

        public static string IPToString(UInt32 aIP) // IP в строку
        {
            return string.Format("{0}.{1}.{2}.{3}", (aIP >> 24) & 255, (aIP >> 16) & 255, (aIP >> 8) & 255, aIP & 255);
        }

        /// <summary>
        /// Returns the text before the first sep and leaves in val whatever follows it; a.b.c with
        /// '.' returns a and leaves b.c. Without sep, the whole text is returned and val becomes
        /// empty, so repeated calls walk the fields and then yield empty strings. A null val throws
        /// on val.Length.
        /// </summary>
        public static string NextTextField(ref string val, char sep)
        {
            string lResult = "";
            int lSepPos;
            bool lNoSep;

            lNoSep = true;
            for (lSepPos = 0; lSepPos < val.Length; lSepPos++)
            {
                if (val[lSepPos] != sep)
                {
                    lResult += val[lSepPos];
                }
                else
                {
                    lNoSep = false;
                    // The separator is dropped from both parts. A sep at the very end leaves val
                    // empty.
                    val = val.Substring(lSepPos + 1, val.Length - lSepPos - 1);
                    break;
                }
            }
            if (lNoSep)
            {
                val = "";
            }

            return lResult;
        }

        /// <summary>
        /// Returns the IP text of the ConnectedAP matching both iedName and apName, or an empty
        /// string. The search stops at the first ConnectedAP matching both names, even if that
        /// ConnectedAP has no IP parameter.
        /// </summary>
        private string GetIPForAP(string sIEDName, string sAPName)  // Получить IP-адрес точки доступа (Access point)
        {
            string lResult;
            
            lResult = "";
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("./scl:Communication/scl:SubNetwork/scl:ConnectedAP", nsmngr))
            {
                if (((XmlElement)node).GetAttribute("iedName") == sIEDName && ((XmlElement)node).GetAttribute("apName") == sAPName)
                {
                    foreach (XmlNode addrnode in node.SelectNodes("./scl:Address/scl:P", nsmngr))
                    {
                        if (((XmlElement)addrnode).GetAttribute("type") == "IP")
                        {
                            lResult = ((XmlElement)addrnode).InnerText;
                            return lResult;
                        }
                    }
                    break;
                }
            }
            return lResult;
        }

        /// <summary>
        /// An empty name returns the first IED child of the root. A non-empty name is matched
        /// against every element named IED anywhere below the root, and the first match wins.
        /// Returns null when nothing matches.
        /// </summary>
        private XmlNode GetIEDNode(string sIEDName)                 // Получить узел IED
        {
            XmlNode lResult;
            XmlNodeList lIEDs;

            lResult = null;
            lIEDs = doc.DocumentElement.GetElementsByTagName("IED");
            if (sIEDName != "")
            {
                foreach (XmlNode iedNode in lIEDs)
                {
                    if (((XmlElement)iedNode).GetAttribute("name") == sIEDName)
                    {
                        lResult = iedNode;
                        break;
                    }
                }
            }
            else
            {
                lResult = doc.DocumentElement.SelectSingleNode("./scl:IED", nsmngr);
            }

            return lResult;
        }

        /// <summary>
        /// Rebuilds FRCBs from every ReportControl under LN0 and LN of each LDevice of the IED,
        /// with LN0 entries first within each LDevice. This order is what SetRCB and GetRCB indexes
        /// refer to, and ConfigureWithFile compares two files entry by entry in it.
        /// </summary>
        private void GetRCBConfig(string sIEDName = "")        // Получить конфигурацию RCB
        {
            XmlNode iedNode;

            this.FRCBs.Clear();
            iedNode = GetIEDNode(sIEDName);
            if (iedNode != null)
            {
                foreach (XmlNode lDeviceNode in iedNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
                {
                    string prefix, lnC, lnI, ldInst;

                    ldInst = ((XmlElement)lDeviceNode).GetAttribute("inst");
                    foreach (XmlNode lrcbNode in lDeviceNode.SelectNodes("./scl:LN0/scl:ReportControl", nsmngr).Cast<XmlNode>().Concat(lDeviceNode.SelectNodes("./scl:LN/scl:ReportControl", nsmngr).Cast<XmlNode>()))
                    {
                        TRCBConfig val = default(TRCBConfig);
                        XmlNode lnode;

                        // sLocation is built from the owning LN. For LDevice LD0 and an LN with
                        // prefix Q0, lnClass XCBR and inst 1 it is LD0/Q0XCBR1; an LN0 with only
                        // lnClass LLN0 gives LD0/LLN0.
                        prefix = ((XmlElement)lrcbNode.ParentNode).GetAttribute("prefix");
                        lnC = ((XmlElement)lrcbNode.ParentNode).GetAttribute("lnClass");
                        lnI = ((XmlElement)lrcbNode.ParentNode).GetAttribute("inst");
                        val.sName = ((XmlElement)lrcbNode).GetAttribute("name");
                        val.sLocation = ldInst + "/" + prefix + lnC + lnI;
                        val.sReportId = ((XmlElement)lrcbNode).GetAttribute("rptID");
                        val.sDatSetName = ((XmlElement)lrcbNode).GetAttribute("datSet");
                        // A missing or non-numeric bufTime or intgPd reads as 0, and confRev reads
                        // as 1. Only the exact text true marks the RCB as buffered.
                        val.nBuffTm = (uint)ICDParser.StrToIntDef(((XmlElement)lrcbNode).GetAttribute("bufTime"), 0);
                        val.nIntegrityPd = (uint)ICDParser.StrToIntDef(((XmlElement)lrcbNode).GetAttribute("intgPd"), 0);
                        val.nConfRev = (uint)ICDParser.StrToIntDef(((XmlElement)lrcbNode).GetAttribute("confRev"), 1);
                        val.bBuffered = ((XmlElement)lrcbNode).GetAttribute("buffered") == "true";

                        // Each TrgOps attribute that is exactly true sets its bit. gi works the
                        // other way: it counts as set unless it is exactly false, so an absent gi
                        // still enables general interrogation. Without a TrgOps element, only the
                        // general interrogation bit is set.
                        lnode = lrcbNode.SelectSingleNode("./scl:TrgOps", nsmngr);
                        if (lnode != null)
                        {
                            val.nTrigOpts = 0;
                            if (((XmlElement)lnode).GetAttribute("dchg") == "true")
                            {
                                val.nTrigOpts = val.nTrigOpts | (uint)S61850_REPORT_TRGOP.data_change;
                            }
                            if (((XmlElement)lnode).GetAttribute("qchg") == "true")
                            {
                                val.nTrigOpts = val.nTrigOpts | (uint)S61850_REPORT_TRGOP.quality_change;
                            }
                            if (((XmlElement)lnode).GetAttribute("dupd") == "true")
                            {
                                val.nTrigOpts = val.nTrigOpts | (uint)S61850_REPORT_TRGOP.data_update;
                            }
                            if (((XmlElement)lnode).GetAttribute("period") == "true")
                            {
                                val.nTrigOpts = val.nTrigOpts | (uint)S61850_REPORT_TRGOP.integrity;
                            }
                            if (((XmlElement)lnode).GetAttribute("gi") != "false")
                            {
                                val.nTrigOpts = val.nTrigOpts | (uint)S61850_REPORT_TRGOP.general_interrogation;
                            }
                        }
                        else
                        {
                            val.nTrigOpts = (uint)S61850_REPORT_TRGOP.general_interrogation;
                        }
                        // OptFields bits are set only for attributes that are exactly true.
                        // Without an OptFields element, no option bits are set.
                        lnode = lrcbNode.SelectSingleNode("./scl:OptFields", nsmngr);
                        if (lnode != null)
                        {
                            val.nOptFields = 0;
                            if (((XmlElement)lnode).GetAttribute("seqNum") == "true")
                            {
                                val.nOptFields = val.nOptFields | (uint)S61850_REPORT_OPTFLD.sequence_number;
                            }
                            if (((XmlElement)lnode).GetAttribute("timeStamp") == "true")
                            {
                                val.nOptFields = val.nOptFields | (uint)S61850_REPORT_OPTFLD.report_time_stamp;
                            }
                            if (((XmlElement)lnode).GetAttribute("dataSet") == "true")
                            {
                                val.nOptFields = val.nOptFields | (uint)S61850_REPORT_OPTFLD.data_set_name;
                            }
                            if (((XmlElement)lnode).GetAttribute("reasonCode") == "true")
                            {
                                val.nOptFields = val.nOptFields | (uint)S61850_REPORT_OPTFLD.reason_for_inclusion;
                            }
                            if (((XmlElement)lnode).GetAttribute("dataRef") == "true")
                            {
                                val.nOptFields = val.nOptFields | (uint)S61850_REPORT_OPTFLD.data_reference;
                            }
                            if (((XmlElement)lnode).GetAttribute("entryID") == "true")
                            {
                                val.nOptFields = val.nOptFields | (uint)S61850_REPORT_OPTFLD.entryID;
                            }
                            if (((XmlElement)lnode).GetAttribute("configRef") == "true")
                            {
                                val.nOptFields = val.nOptFields | (uint)S61850_REPORT_OPTFLD.conf_rev;
                            }
                            if (((XmlElement)lnode).GetAttribute("bufOvfl") == "true")
                            {
                                val.nOptFields = val.nOptFields | (uint)S61850_REPORT_OPTFLD.buffer_overflow;
                            }
                        }
                        else
                        {
                            val.nOptFields = 0;
                        }
                        this.FRCBs.Add(val);
                    }
                }
            }
        }

        /// <summary>
        /// Both name and location are compared because the same RCB name may occur in several LNs
        /// or LDevices. Returns the first match or -1.
        /// </summary>
        private int GetRCBIdxByName(string sName, string sLocation) // Получить индекс RCB по имени
        {
            int lResult;
            
            lResult = -1;
            for (int i = 0; i < FRCBs.Count; i++)
            {
                if (FRCBs[i].sName == sName && FRCBs[i].sLocation == sLocation)
                {
                    lResult = i;
                    break;
                }
            }

            return lResult;
        }

        /// <summary>
        /// Walks the same ReportControl elements as GetRCBConfig and rewrites the attributes of
        /// each one that has a list entry with equal name and location; elements with no such entry
        /// are left as they are. An empty datSet or rptID removes that attribute instead of writing
        /// an empty one.
        /// </summary>
        private void UpdateRCBConfig()      // Записать отредактиров. значения в дерево (Только атрибуты для ReportControl)
        {
            XmlNode iedNode;
            string prefix, lnC, lnI, ldInst;

            iedNode = GetIEDNode(this.FIEDName);
            if (iedNode != null)
            {
                foreach (XmlNode lDeviceNode in iedNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
                {
                    ldInst = ((XmlElement)lDeviceNode).GetAttribute("inst");
                    foreach (XmlNode lrcbNode in lDeviceNode.SelectNodes("./scl:LN0/scl:ReportControl", nsmngr).Cast<XmlNode>().Concat(lDeviceNode.SelectNodes("scl:LN/scl:ReportControl", nsmngr).Cast<XmlNode>()))
                    {
                        int lRcbIDx;

                        prefix = ((XmlElement)lrcbNode.ParentNode).GetAttribute("prefix");
                        lnC = ((XmlElement)lrcbNode.ParentNode).GetAttribute("lnClass");
                        lnI = ((XmlElement)lrcbNode.ParentNode).GetAttribute("inst");
                        lRcbIDx = GetRCBIdxByName(((XmlElement)lrcbNode).GetAttribute("name"), ldInst + "/" + prefix + lnC + lnI);
                        if (lRcbIDx != -1)
                        {
                            TRCBConfig val;
                            XmlNode lnode;

                            val = FRCBs[lRcbIDx];
                            if (val.sDatSetName != "")
                            {
                                ((XmlElement)lrcbNode).SetAttribute("datSet", val.sDatSetName);
                            }
                            else
                            {
                                ((XmlElement)lrcbNode).RemoveAttribute("datSet");
                            }
                            if (val.sReportId != "")
                            {
                                ((XmlElement)lrcbNode).SetAttribute("rptID", val.sReportId);
                            }
                            else
                            {
                                ((XmlElement)lrcbNode).RemoveAttribute("rptID");
                            }
                            ((XmlElement)lrcbNode).SetAttribute("bufTime", val.nBuffTm.ToString());
                            ((XmlElement)lrcbNode).SetAttribute("intgPd", val.nIntegrityPd.ToString());
                            ((XmlElement)lrcbNode).SetAttribute("confRev", val.nConfRev.ToString());

                            // A missing TrgOps is created as the first child. Every trigger flag
                            // is then written explicitly as true or false, so attributes that were
                            // absent become explicit.
                            lnode = lrcbNode.SelectSingleNode("./scl:TrgOps", nsmngr);
                            if (lnode == null)      // Создать новый
                            {
                                lnode = doc.CreateElement("TrgOps", SCLNamespacePath);
                                lrcbNode.InsertBefore(lnode, lrcbNode.FirstChild);
                            }
                            if ((val.nTrigOpts & (uint)S61850_REPORT_TRGOP.data_change) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("dchg", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("dchg", "false");
                            }
                            if ((val.nTrigOpts & (uint)S61850_REPORT_TRGOP.quality_change) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("qchg", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("qchg", "false");
                            }
                            if ((val.nTrigOpts & (uint)S61850_REPORT_TRGOP.data_update) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("dupd", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("dupd", "false");
                            }
                            if ((val.nTrigOpts & (uint)S61850_REPORT_TRGOP.integrity) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("period", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("period", "false");
                            }
                            if ((val.nTrigOpts & (uint)S61850_REPORT_TRGOP.general_interrogation) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("gi", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("gi", "false");
                            }

                            lnode = lrcbNode.SelectSingleNode("./scl:OptFields", nsmngr);
                            // When TrgOps was just created as the first child above, FirstChild is
                            // that TrgOps, so the new OptFields lands right after it.
                            if (lnode == null)      // Создать новый
                            {
                                lnode = doc.CreateElement("OptFields", SCLNamespacePath);
                                lrcbNode.InsertAfter(lnode, lrcbNode.FirstChild);
                            }
                            if ((val.nOptFields & (uint)S61850_REPORT_OPTFLD.sequence_number) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("seqNum", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("seqNum", "false");
                            }
                            if ((val.nOptFields & (uint)S61850_REPORT_OPTFLD.report_time_stamp) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("timeStamp", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("timeStamp", "false");
                            }
                            if ((val.nOptFields & (uint)S61850_REPORT_OPTFLD.data_set_name) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("dataSet", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("dataSet", "false");
                            }
                            if ((val.nOptFields & (uint)S61850_REPORT_OPTFLD.reason_for_inclusion) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("reasonCode", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("reasonCode", "false");
                            }
                            if ((val.nOptFields & (uint)S61850_REPORT_OPTFLD.data_reference) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("dataRef", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("dataRef", "false");
                            }
                            if ((val.nOptFields & (uint)S61850_REPORT_OPTFLD.conf_rev) != 0)
                            {
                                ((XmlElement)lnode).SetAttribute("configRef", "true");
                            }
                            else
                            {
                                ((XmlElement)lnode).SetAttribute("configRef", "false");
                            }
                            // entryID and bufOvfl are written only for buffered RCBs. For an
                            // unbuffered one, any existing values of these two attributes are left
                            // untouched.
                            if (val.bBuffered)
                            {
                                if ((val.nOptFields & (uint)S61850_REPORT_OPTFLD.entryID) != 0)
                                {
                                    ((XmlElement)lnode).SetAttribute("entryID", "true");
                                }
                                else
                                {
                                    ((XmlElement)lnode).SetAttribute("entryID", "false");
                                }
                                if ((val.nOptFields & (uint)S61850_REPORT_OPTFLD.buffer_overflow) != 0)
                                {
                                    ((XmlElement)lnode).SetAttribute("bufOvfl", "true");
                                }
                                else
                                {
                                    ((XmlElement)lnode).SetAttribute("bufOvfl", "false");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the Address element of the GSE entry, inside the IED's ConnectedAP, whose ldInst
        /// and cbName name this GOOSE control block.
        /// </summary>
        private XmlNode GetGSEAddrNode(string sIEDName, string sLDName, string sGcbName)    // Получить node адреса GSEControl
        {
            XmlNode lResult;

            lResult = GetConnAPNode(sIEDName);
            if (lResult != null)
            {
                XmlNodeList gseList;

                // lResult is reused for the search result, so it is cleared here; otherwise the
                // ConnectedAP found above would be handed back as if it were an Address.
                gseList = lResult.SelectNodes("./scl:GSE", nsmngr);
                lResult = null;
                foreach (XmlNode node in gseList)
                {
                    if (((XmlElement)node).GetAttribute("ldInst") == sLDName &&
                        ((XmlElement)node).GetAttribute("cbName") == sGcbName)
                    {
                        lResult = node.SelectSingleNode("./scl:Address", nsmngr);
                        break;
                    }
                }
            }
            // If no GSE matches, null is returned.
            return lResult;
        }

        /// <summary>
        /// Rebuilds FGCBs from GSEControl elements under LN0 only, one entry per element in
        /// document order. It reads name, datSet, appID and confRev from the element, and MAC and
        /// APPID from the matching GSE address in Communication.
        /// </summary>
        private void GetGCBConfig(string sIEDName = "")     // Получить конфигурацию GCBs
        {
            XmlNode lIedNode;

            this.FGCBs.Clear();
            lIedNode = GetIEDNode(sIEDName);
            if (lIedNode != null)
            {
                string val;

                foreach (XmlNode lDeviceNode in lIedNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
                {
                    val = ((XmlElement)lDeviceNode).GetAttribute("inst");
                    foreach (XmlNode lGcbNode in lDeviceNode.SelectNodes("./scl:LN0/scl:GSEControl", nsmngr))
                    {
                        TGCBConfig lGcb;
                        XmlNode lAddressNode;

                        lGcb.sName = ((XmlElement)lGcbNode).GetAttribute("name");
                        lGcb.sLocation = val + "/LLN0";
                        lGcb.sDatSetName = ((XmlElement)lGcbNode).GetAttribute("datSet");
                        // sGOOSEID takes the appID attribute text, while nAppId below is the
                        // numeric APPID parameter of the GSE address; the two are separate values.
                        lGcb.sGOOSEID = ((XmlElement)lGcbNode).GetAttribute("appID");
                        // A missing or non-numeric confRev reads as 1.
                        lGcb.nConfRev = (UInt32)StrToIntDef(((XmlElement)lGcbNode).GetAttribute("confRev"), 1);
                        // Defaults kept when there is no GSE address, or when it lacks a
                        // MAC-Address or an APPID parameter.
                        lGcb.nMAC = 0x010CCD010000;
                        lGcb.nAppId = 0;
                        // The same sIEDName is passed, so an empty name finds the first
                        // ConnectedAP, matching the first IED that GetIEDNode returned.
                        lAddressNode = this.GetGSEAddrNode(sIEDName, val, lGcb.sName);
                        if (lAddressNode != null)
                        {
                            foreach (XmlNode lPNode in lAddressNode.SelectNodes("./scl:P", nsmngr))
                            {
                                string pType;

                                pType = ((XmlElement)lPNode).GetAttribute("type");
                                if (pType == "MAC-Address")
                                {
                                    lGcb.nMAC = ICDParser.MACFromString(((XmlElement)lPNode).InnerText);
                                }
                                else if (pType == "APPID")
                                {
                                    // APPID text is hex, e.g. 000A gives 10. The cast keeps the
                                    // low 16 bits, and non-hex text gives 0.
                                    lGcb.nAppId = (UInt16)NumberFromHexString(((XmlElement)lPNode).InnerText);
                                }
                            }
                        }
                        this.FGCBs.Add(lGcb);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds FDatasets from each DataSet under LN0 or LN of every LDevice, taking the seven
        /// attributes of each FCDA as plain strings. Missing attributes become empty strings, and a
        /// DataSet without FCDAs yields an entry with an empty element list.
        /// </summary>
        private void GetDSConfig(string sIEDName = "")      // Получить конфигурацию фиксированных DS
        {
            XmlNode iedNode;

            this.FDatasets.Clear();
            iedNode = GetIEDNode(sIEDName);
            if (iedNode != null)
            {
                string ldInst;

                foreach (XmlNode lDeviceNode in iedNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
                {
                    ldInst = ((XmlElement)lDeviceNode).GetAttribute("inst");
                    // The XPath union returns DataSets in document order, so within one LDevice
                    // the list follows the file.
                    foreach (XmlNode lDSNode in lDeviceNode.SelectNodes("./scl:LN0/scl:DataSet | ./scl:LN/scl:DataSet", nsmngr))
                    {
                        string lnName;
                        TDatasetConfig lDataSet;
                        XmlNodeList lDSElements;

                        lnName = ((XmlElement)lDSNode.ParentNode).GetAttribute("prefix") + ((XmlElement)lDSNode.ParentNode).GetAttribute("lnClass") + ((XmlElement)lDSNode.ParentNode).GetAttribute("inst");
                        lDataSet.sLDName = ldInst;
                        // Data set names are kept as "<LN>$<name>" so that the LN can be split off
                        // again with NextTextField(..., '$') when writing back. For LN0 the LN part
                        // is "LLN0".
                        lDataSet.sName = lnName + "$" + ((XmlElement)lDSNode).GetAttribute("name");
                        lDSElements = lDSNode.SelectNodes("./scl:FCDA", nsmngr);
                        lDataSet.aElements = new List<TFCDADesc>();
                        foreach (XmlNode lElementNode in lDSElements)
                        {
                            TFCDADesc lElement;

                            lElement.prefix = ((XmlElement)lElementNode).GetAttribute("prefix");
                            lElement.lnClass = ((XmlElement)lElementNode).GetAttribute("lnClass");
                            lElement.lnInst = ((XmlElement)lElementNode).GetAttribute("lnInst");
                            lElement.fc = ((XmlElement)lElementNode).GetAttribute("fc");
                            lElement.doName = ((XmlElement)lElementNode).GetAttribute("doName");
                            lElement.daName = ((XmlElement)lElementNode).GetAttribute("daName");
                            lElement.ldInst = ((XmlElement)lElementNode).GetAttribute("ldInst");
                            lDataSet.aElements.Add(lElement);
                        }
                        this.FDatasets.Add(lDataSet);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the MMS-style reference LD/LN$FC$DO$DA and turns every '.' into '$'. ldInst LD0,
        /// lnClass MMXU, lnInst 1, fc MX, doName TotW and daName mag.f give
        /// LD0/MMXU1$MX$TotW$mag$f. Without a daName, the reference ends at the DO.
        /// </summary>
        private string FCDAToMMSReference(TFCDADesc fcda)   // Преобразование в MMS ссылку
        {
            string lResult;
            string LNName;

            lResult = fcda.ldInst + "/";

            LNName = fcda.prefix + fcda.lnClass + fcda.lnInst;
            lResult = lResult + LNName + "$";

            lResult = lResult + fcda.fc + "$";
            lResult = lResult + fcda.doName;
            if (fcda.daName != "")
            {
                lResult = lResult + "$" + fcda.daName;
            }

            lResult = lResult.Replace('.', '$');

            return lResult;
        }

        /// <summary>
        /// Resolves such a reference against the selected IED. The part before '/' must equal an
        /// LDevice inst, and the next part must equal an LN's prefix, lnClass and inst joined. The
        /// part after that is taken as fc, and SubElementsToFCDA walks the rest through the
        /// LNodeType. Returns false when the LDevice or LN is not found.
        /// </summary>
        private bool MMSReferenceToFCDA(string sMMSReference, ref TFCDADesc fcda)  // Преобразовывает MMS-ссылку и записывает её составляющие в fcda
        {
            bool lResult;
            string ldInst, lnName;
            XmlNode iedNode;

            ldInst = NextTextField(ref sMMSReference, '/');
            lnName = NextTextField(ref sMMSReference, '$');
            lResult = false;
            
            iedNode = this.GetIEDNode(FIEDName);
            if (iedNode != null)
            {
                string LDName;

                foreach (XmlNode lDeviceNode in iedNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr)) // Находим требуемое LDevice
                {
                    LDName = ((XmlElement)lDeviceNode).GetAttribute("inst");
                    if (ldInst == LDName)
                    {
                        string lnClass, prefix, lnI;

                        foreach (XmlNode lLNodeNode in lDeviceNode.SelectNodes("./scl:LN0", nsmngr).Cast<XmlNode>().Concat(lDeviceNode.SelectNodes("./scl:LN", nsmngr).Cast<XmlNode>())) // Находим требуемый LN
                        {
                            prefix = ((XmlElement)lLNodeNode).GetAttribute("prefix");
                            lnClass = ((XmlElement)lLNodeNode).GetAttribute("lnClass");
                            lnI = ((XmlElement)lLNodeNode).GetAttribute("inst");
                            // LN0 elements are tried before LN elements, and the first LN whose
                            // composed name matches decides.
                            if (lnName == prefix + lnClass + lnI)
                            {
                                string lnType;

                                lnType = ((XmlElement)lLNodeNode).GetAttribute("lnType");
                                fcda.ldInst = ldInst;
                                fcda.lnClass = lnClass;
                                fcda.lnInst = lnI;
                                fcda.prefix = prefix;
                                // doName and daName are cleared because SubElementsToFCDA appends
                                // to them as it descends.
                                fcda.doName = "";
                                fcda.daName = "";
                                fcda.fc = NextTextField(ref sMMSReference, '$');
                                // For LD0/MMXU1$MX$TotW$mag$f, fc becomes MX, and TotW$mag$f is
                                // left for the walk through the LNodeType.
                                return SubElementsToFCDA(GetTypeNode(lnType, "LNodeType"), sMMSReference, ref fcda);
                            }
                        }
                    }
                }
            }
            return lResult;
        }

        /// <summary>
        /// Takes the next '$' part and looks for a child of the type node with that name. On a
        /// match it records the name and, if text remains, recurses into the DOType or DAType named
        /// by the child's type attribute. Returns true once the reference is used up at a matching
        /// element, and false when a part matches nothing or a type node is missing.
        /// </summary>
        private bool SubElementsToFCDA(XmlNode parent, string sMMSReference, ref TFCDADesc fcda)    // Разбирает остаток MMS-ссылки по модели данных и записывает в fcda
        {
            if (parent != null)
            {
                string lRefPart;

                lRefPart = NextTextField(ref sMMSReference, '$');
                // Children are visited in order, and the first match decides; a later sibling with
                // the same name is never reached.
                for (XmlNode subNode = parent.FirstChild; subNode != null; subNode = subNode.NextSibling)
                {
                    switch (subNode.LocalName)
                    {
                        // A DO sets doName; an SDO further down appends '.' and its own name to
                        // it.
                        case "DO":
                            {
                                string lDatName, elType;

                                lDatName = ((XmlElement)subNode).GetAttribute("name");
                                if (lRefPart == lDatName)
                                {
                                    elType = ((XmlElement)subNode).GetAttribute("type");
                                    fcda.doName = lRefPart;
                                    if (sMMSReference != "")
                                    {
                                        return SubElementsToFCDA(GetTypeNode(elType, "DOType"), sMMSReference, ref fcda);
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                                break;
                            }
                        case "SDO":
                            {
                                string lDatName, elType;

                                lDatName = ((XmlElement)subNode).GetAttribute("name");
                                if (lRefPart == lDatName)
                                {
                                    elType = ((XmlElement)subNode).GetAttribute("type");
                                    fcda.doName = fcda.doName + "." + lRefPart;
                                    if (sMMSReference != "")
                                    {
                                        return SubElementsToFCDA(GetTypeNode(elType, "DOType"), sMMSReference, ref fcda);
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                                break;
                            }
                        case "DA":
                            {
                                string lFc;
                                string lDatName;

                                lDatName = ((XmlElement)subNode).GetAttribute("name");
                                lFc = ((XmlElement)subNode).GetAttribute("fc");
                                // A DA matches only when its fc also equals the reference's fc, so
                                // the same name under another fc is skipped. Each match appends
                                // '.' and the part to daName: for TotW$mag$f, the DA mag gives
                                // .mag and the BDA f then gives .mag.f.
                                if ((lRefPart == lDatName) && (lFc == fcda.fc))
                                {
                                    string elType;

                                    elType = ((XmlElement)subNode).GetAttribute("type");
                                    fcda.daName = fcda.daName + "." + lRefPart;
                                    if (sMMSReference != "")
                                    {
                                        return SubElementsToFCDA(GetTypeNode(elType, "DAType"), sMMSReference, ref fcda);
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                                break;
                            }
                        // BDA members of a structured DAType are matched by name alone, since they
                        // have no fc of their own.
                        case "BDA":
                            {
                                string lDatName;

                                lDatName = ((XmlElement)subNode).GetAttribute("name");
                                if (lRefPart == lDatName)
                                {
                                    string elType;

                                    elType = ((XmlElement)subNode).GetAttribute("type");
                                    fcda.daName = fcda.daName + "." + lRefPart;
                                    if (sMMSReference != "")
                                    {
                                        return SubElementsToFCDA(GetTypeNode(elType, "DAType"), sMMSReference, ref fcda);
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                                break;
                            }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks that an element exists in the selected IED's model by turning it into a reference
        /// and resolving it again. The struct is passed by value, so the fields rewritten during
        /// resolution do not reach the caller.
        /// </summary>
        private bool IsFCDAOK(TFCDADesc fcda)             // В модели есть доступ к заданному fcda
        {
            string sMMSReference;

            sMMSReference = this.FCDAToMMSReference(fcda);
            return MMSReferenceToFCDA(sMMSReference, ref fcda);
        }

        /// <summary>
        /// True only when every element resolves; an empty list gives true.
        /// </summary>
        private bool IsFCDAListOK(List<TFCDADesc> lElements)      // В модели есть доступ к заданному массиву fcda
        {
            foreach (TFCDADesc lElement in lElements)
            {
                if (!this.IsFCDAOK(lElement))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills sList with LD/LN$name for every non-empty data set whose LD/LN equals sLocation;
        /// for example, LD0/LLN0 collects LD0/LLN0$DS1. The list is cleared first, and FDatasets is
        /// not changed because dsName is a local copy.
        /// </summary>
        private void GetDSsByLocation(string sLocation, List<string> sList)           // Получить список DataSet по заданной локации
        {
            string lLoc, dsName;
            int i;

            sList.Clear();
            for (i = 0; i < FDatasets.Count; i++)
            {
                if ((FDatasets[i].aElements != null) && (FDatasets[i].aElements.Count > 0)) // Пустые DataSets пропускаем
                {
                    lLoc = FDatasets[i].sLDName + "/";

                    dsName = FDatasets[i].sName;
                    lLoc += NextTextField(ref dsName, '$');

                    if (lLoc == sLocation)
                    {
                        sList.Add(lLoc + '$' + dsName);
                    }
                }
            }
        }

        /// <summary>
        /// Splits an LN name by scanning back over trailing digits for inst, then taking the four
        /// characters before them as the class and the rest as the prefix: Q0XCBR1 gives Q0, XCBR
        /// and 1. With fewer than four characters before the digits, prefix and class stay empty;
        /// an all-digit name leaves all three empty.
        /// </summary>
        public static void GetLNParts(string sLN, out string sLNPrefix, out string sLNClass, out string sLNInst)  // Разбить LN на три составляющие
        {
            sLNInst = "";
            sLNPrefix = "";
            sLNClass = "";
            // Handled first because the scan would take the final 0 as inst and, finding only
            // three characters before it, return an empty class.
            if (sLN == "LLN0")
            {
                sLNPrefix = "";
                sLNClass = "LLN0";
                sLNInst = "";
                return;
            }
            for (int i = sLN.Length - 1; i >= 0; i--)
            {
                switch (sLN[i])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        {
                            continue;
                        }
                    default:
                        {
                            sLNInst = sLN.Substring(i + 1, sLN.Length - i - 1);
                            if (i >= 3)
                            {
                                sLNClass = sLN.Substring(i - 3, 4);
                                sLNPrefix = sLN.Substring(0, i - 3);
                            }
                            else
                            {
                                sLNPrefix = "";
                            }
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Writes the packed IP, mask and gateway back as dotted text into P elements of these
        /// three types. A type without a P element is not added, and nothing changes when the
        /// ConnectedAP or its Address is missing.
        /// </summary>
        private void UpdateAddresses()      // Обновить адрес устройства
        {
            XmlNode subElem;

            // The address of the selected IED's ConnectedAP is updated, the one GetAddresses reads.
            subElem = GetConnAPNode(FIEDName)?.SelectSingleNode("./scl:Address", nsmngr);
            if (subElem != null)
            {
                foreach (XmlNode node in subElem.SelectNodes("./scl:P", nsmngr))
                {
                    string val;

                    val = ((XmlElement)node).GetAttribute("type");
                    if (val == "IP")
                    {
                        node.InnerText = ICDParser.IPToString(this.FIPAddress);
                    }
                    else if (val == "IP-SUBNET")
                    {
                        node.InnerText = ICDParser.IPToString(this.FIPMask);
                    }
                    else if (val == "IP-GATEWAY")
                    {
                        node.InnerText = ICDParser.IPToString(this.FGWAddress);
                    }
                }
            }
        }

        /// <summary>
        /// The key is name plus LD/LLN0, mirroring how GetGCBConfig builds sLocation. Returns the
        /// first match or -1.
        /// </summary>
        private int GetGCBIdxByName(string sName, string sLocation) // Получить индекс GCB по имени
        {
            int lResult = -1;

            for (int i = 0; i < this.FGCBs.Count; i++)
            {
                if (this.FGCBs[i].sName == sName && this.FGCBs[i].sLocation == sLocation)
                {
                    lResult = i;
                    break;
                }
            }
            return lResult;
        }

        /// <summary>
        /// Rewrites datSet, confRev and appID of each GSEControl under LN0 that has a list entry,
        /// then the MAC-Address and APPID texts of its GSE address. Parameters that are absent are
        /// not created.
        /// </summary>
        private void UpdateGCBConfig()      // Обновить конфигурацию GCB
        {
            XmlNode iedNode;
            string ldInst;

            iedNode = GetIEDNode(this.FIEDName);
            if (iedNode != null)
            {
                foreach (XmlNode lDeviceNode in iedNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
                {
                    ldInst = ((XmlElement)lDeviceNode).GetAttribute("inst");
                    foreach (XmlNode lGcbNode in lDeviceNode.SelectNodes("./scl:LN0/scl:GSEControl", nsmngr))
                    {
                        int lGcbIDx;

                        lGcbIDx = GetGCBIdxByName(((XmlElement)lGcbNode).GetAttribute("name"), ldInst + "/LLN0");
                        if (lGcbIDx != -1)
                        {
                            TGCBConfig val;
                            XmlNode lAddressNode;

                            val = FGCBs[lGcbIDx];
                            // An empty datSet removes the attribute. The confRev and appID that
                            // follow are always written, appID even when sGOOSEID is empty.
                            if (val.sDatSetName != "")
                            {
                                ((XmlElement)lGcbNode).SetAttribute("datSet", val.sDatSetName);
                            }
                            else
                            {
                                ((XmlElement)lGcbNode).RemoveAttribute("datSet");
                            }
                            ((XmlElement)lGcbNode).SetAttribute("confRev", val.nConfRev.ToString());
                            ((XmlElement)lGcbNode).SetAttribute("appID", val.sGOOSEID);
                            lAddressNode = this.GetGSEAddrNode(this.FIEDName, ldInst, val.sName);
                            if (lAddressNode != null)
                            {
                                foreach (XmlNode lPNode in lAddressNode.SelectNodes("./scl:P", nsmngr))
                                {
                                    string pType;

                                    pType = ((XmlElement)lPNode).GetAttribute("type");
                                    if (pType == "MAC-Address")
                                    {
                                        // The MAC goes back in the '-'-separated form, e.g.
                                        // 01-0C-CD-01-00-01, and the APPID as four hex digits, so
                                        // 10 becomes 000A.
                                        lPNode.InnerText = ICDParser.MACToString(val.nMAC);
                                    }
                                    else if (pType == "APPID")
                                    {
                                        lPNode.InnerText = NumberToHexString(val.nAppId, 4);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every DataSet under LN0 or LN of all LDevices of the named IED, or of the first
        /// IED for an empty name. UpdateDSConfig calls it before rebuilding them from FDatasets.
        /// </summary>
        private void RemoveOldDSes(string sIEDName = "") // Удаляем существующие
        {
            XmlNode iedNode;

            iedNode = GetIEDNode(sIEDName);
            if (iedNode != null)
            {
                foreach (XmlNode lDeviceNode in iedNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
                {
                    foreach (XmlNode lDsNode in lDeviceNode.SelectNodes("./scl:LN0/scl:DataSet | ./scl:LN/scl:DataSet", nsmngr))
                    {
                        lDsNode.ParentNode.RemoveChild(lDsNode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first LDevice of the selected IED whose inst equals sLDName, or null.
        /// </summary>
        private XmlNode GetLDNodeByName(string sLDName)
        {
            XmlNode lResult;
            XmlNode currIEDNode;

            lResult = null;
            currIEDNode = GetIEDNode(this.FIEDName);
            if (currIEDNode != null)
            {
                foreach (XmlNode LDNode in currIEDNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
                {
                    if (((XmlElement)LDNode).GetAttribute("inst") == sLDName)
                    {
                        lResult = LDNode;
                        break;
                    }
                }
            }

            return lResult;
        }

        /// <summary>
        /// Finds an LN under an LDevice. The name LLN0 selects the LN0 element at once; any other
        /// name must equal prefix plus lnClass plus inst of an LN0 or LN. LN0 elements are tested
        /// first, and the result is null for a null node or when nothing matches.
        /// </summary>
        private XmlNode GetLNNode(XmlNode node, string sLN)
        {
            XmlNode lResult;
            string lLN;

            lResult = null;
            if (node != null)
            {
                foreach (XmlNode lnNode in node.SelectNodes("./scl:LN0", nsmngr).Cast<XmlNode>().Concat(node.SelectNodes("./scl:LN", nsmngr).Cast<XmlNode>()))
                {
                    if (lnNode.LocalName == "LN0" && sLN == "LLN0")
                    {
                        lResult = lnNode;
                        return lResult;
                    }

                    lLN = ((XmlElement)lnNode).GetAttribute("prefix") + ((XmlElement)lnNode).GetAttribute("lnClass") + ((XmlElement)lnNode).GetAttribute("inst");
                    if (sLN == lLN)
                    {
                        lResult = lnNode;
                        break;
                    }
                }
            }
            return lResult;
        }

        /// <summary>
        /// Works like SubElementsToFCDA, but walks a '.'-separated reference and returns the bType
        /// attribute of the element where the reference ends. Returns an empty string when a part
        /// matches nothing or a type node is missing. DO and SDO are handled alike, DA must also
        /// match fc, and sReference is consumed part by part.
        /// </summary>
        private string GetSubElementType(XmlNode parent, ref string sReference, string fc)   // Получить тип подэлемента
        {
            string lResult;

            lResult = "";
            if (parent != null)
            {
                string sPart;

                sPart = NextTextField(ref sReference, '.');
                for (XmlNode subNode = parent.FirstChild; subNode != null; subNode = subNode.NextSibling)
                {
                    switch (subNode.LocalName)
                    {
                        case "DO":
                        case "SDO":
                            {
                                string doName, elType;

                                doName = ((XmlElement)subNode).GetAttribute("name");
                                if (sPart == doName)
                                {
                                    elType = ((XmlElement)subNode).GetAttribute("type");
                                    if (sReference != "")
                                    {
                                        return this.GetSubElementType(GetTypeNode(elType, "DOType"), ref sReference, fc);
                                    }
                                    else
                                    {
                                        lResult = ((XmlElement)subNode).GetAttribute("bType");
                                        return lResult;
                                    }
                                }
                                break;
                            }
                        case "DA":
                            {
                                string daName, daFc;

                                daName = ((XmlElement)subNode).GetAttribute("name");
                                daFc = ((XmlElement)subNode).GetAttribute("fc");
                                if ((sPart == daName) && (daFc == fc))
                                {
                                    string elType;

                                    elType = ((XmlElement)subNode).GetAttribute("type");
                                    if (sReference != "")
                                    {
                                        return this.GetSubElementType(GetTypeNode(elType, "DAType"), ref sReference, fc);
                                    }
                                    else
                                    {
                                        lResult = ((XmlElement)subNode).GetAttribute("bType");
                                        return lResult;
                                    }
                                }
                                break;
                            }
                        case "BDA":
                            {
                                string daName;

                                daName = ((XmlElement)subNode).GetAttribute("name");
                                if (sPart == daName)
                                {
                                    string elType;

                                    elType = ((XmlElement)subNode).GetAttribute("type");
                                    if (sReference != "")
                                    {
                                        return this.GetSubElementType(GetTypeNode(elType, "DAType"), ref sReference, fc);
                                    }
                                    else
                                    {
                                        lResult = ((XmlElement)subNode).GetAttribute("bType");
                                        return lResult;
                                    }
                                }
                                break;
                            }
                    }
                }

            }
            return lResult;
        }

        /// <summary>
        /// Finds the basic type of an external reference in the publishing IED named in the
        /// description. It goes from the IED to the LDevice by inst, the LN by name and its
        /// LNodeType, then follows the DO.DA path; doName Pos, daName stVal and fc ST resolve
        /// Pos.stVal. Any failed step returns an empty string.
        /// </summary>
        private string GetTypeForExtRef(TExtRefDesc lDesc)      // Получить тип для Ext Ref
        {
            string lResult;

            lResult = "";
            XmlNode lIED;

            // lDesc.iedName is the publishing IED found by GetExtRefConfig, not the selected one.
            lIED = this.GetIEDNode(lDesc.iedName);
            XmlNode lLDNode = null;

            if (lIED == null)
            {
                return lResult;
            }

            foreach (XmlElement lDevice in lIED.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
            {
                if (lDevice.GetAttribute("inst") == lDesc.ldInst)
                {
                    lLDNode = lDevice;
                    break;
                }
            }

            if (lLDNode == null)
            {
                return lResult;
            }

            XmlNode lLN;
            lLN = this.GetLNNode(lLDNode, lDesc.prefix + lDesc.lnClass + lDesc.lnInst);

            if (lLN == null)
            {
                return lResult;
            }

            XmlNode lLNType;
            lLNType = this.GetTypeNode(((XmlElement)lLN).GetAttribute("lnType"), "LNodeType");

            if (lLNType != null)
            {
                string lRef;

                lRef = lDesc.doName;
                if (lDesc.daName != "")
                {
                    lRef = lRef + "." + lDesc.daName;
                }
                lResult = this.GetSubElementType(lLNType, ref lRef, lDesc.fc);
            }

            return lResult;
        }

        /// <summary>
        /// Only elements whose basic type is BOOLEAN are accepted.
        /// </summary>
        private bool IsExtRefCTypeSupported(TExtRefDesc lDesc)
        {
            string sType;
            
            sType = this.GetTypeForExtRef(lDesc);
            if (sType == "BOOLEAN") // Пока единственный поддерживаемый тип
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For every IED other than iedName, lists each BOOLEAN element of each GOOSE data set
        /// published from LN0, together with the GOOSE address data a subscriber needs. The
        /// returned list is FExtRefs itself, so the next call clears what an earlier caller is
        /// holding.
        /// </summary>
        public List<TExtRefConfig> GetExtRefConfig(string iedName)     // Получить конфигурацию Ext Ref для заданного IED-а
        {
            this.FExtRefs.Clear();
            foreach (XmlElement lIEDNode in doc.DocumentElement.SelectNodes("./scl:IED", nsmngr))
            {
                string lIedName = lIEDNode.GetAttribute("name");

                // IEDs are compared by name only; the IED named iedName is never listed as a
                // publisher to itself.
                if (lIedName != iedName)    // Не сам себе является сабом
                {
                    foreach (XmlElement lGCBNode in lIEDNode.SelectNodes("./scl:AccessPoint/scl:Server/scl:LDevice/scl:LN0/scl:GSEControl", nsmngr))
                    {
                        string lLDInst, lName;
                        string lDSetName;

                        lLDInst = ((XmlElement)lGCBNode.ParentNode.ParentNode).GetAttribute("inst");
                        lName = lGCBNode.GetAttribute("name");
                        lDSetName = lGCBNode.GetAttribute("datSet");
                        TExtRefDesc ldesc;
                        // The control block reference is the IED name and LDevice inst run
                        // together, then /LLN0. and the block name. IED2, LD0 and gcb01 give
                        // IED2LD0/LLN0.gcb01.
                        ldesc.gcbRef = lIedName + lLDInst + "/LLN0." + lName;
                        ldesc.iedName = lIedName;
                        TExtRefAddr lAddr;
                        lAddr.sGOOSEID = lGCBNode.GetAttribute("appID");
                        // A missing or non-numeric confRev reads as 0 here, whereas GetGCBConfig
                        // uses 1.
                        lAddr.nConfRev = (UInt32)ICDParser.StrToIntDef(lGCBNode.GetAttribute("confRev"), 0);
                        lAddr.sDatSetName = lDSetName;
                        lAddr.sName = lName;
                        XmlNode lAddrNode;
                        lAddrNode = this.GetGSEAddrNode(lIedName, lLDInst, lName);
                        // A block with no GSE address in Communication yields no entries at all.
                        if (lAddrNode != null)
                        {
                            XmlNodeList lPNodes;
                            string pType;

                            lPNodes = lAddrNode.SelectNodes("./scl:P", nsmngr);
                            lAddr.nMAC = 0;
                            lAddr.nAppId = 0;
                            foreach (XmlElement lPNode in lPNodes)
                            {
                                pType = lPNode.GetAttribute("type");
                                if (pType == "MAC-Address")
                                {
                                    lAddr.nMAC = ICDParser.MACFromString(lPNode.InnerText);
                                }
                                else if (pType == "APPID")
                                {
                                    lAddr.nAppId = (UInt16)this.NumberFromHexString(lPNode.InnerText);
                                }
                            }

                            // The data set is looked up by the name in the datSet attribute, among
                            // the DataSets of the same LN0 as the GSEControl.
                            foreach (XmlElement lDSElem in lGCBNode.ParentNode.SelectNodes("./scl:DataSet", nsmngr))    // Требуемый элемент в этом DataSet-е
                            {
                                if (lDSElem.GetAttribute("name") == lDSetName)
                                {
                                    UInt16 DSIndex;
                                    XmlNodeList lDSElements;

                                    DSIndex = 0;
                                    lDSElements = lDSElem.SelectNodes("./scl:FCDA", nsmngr);
                                    foreach (XmlElement lFCDA in lDSElements)
                                    {
                                        TExtRefConfig lExtRef;

                                        // ldesc and lAddr are structs, so assigning them into
                                        // lExtRef copies them. Each entry keeps its own values
                                        // even though the same locals are reused for the next
                                        // FCDA.
                                        ldesc.ldInst = lFCDA.GetAttribute("ldInst");
                                        ldesc.prefix = lFCDA.GetAttribute("prefix");
                                        ldesc.lnClass = lFCDA.GetAttribute("lnClass");
                                        ldesc.lnInst = lFCDA.GetAttribute("lnInst");
                                        ldesc.doName = lFCDA.GetAttribute("doName");
                                        ldesc.daName = lFCDA.GetAttribute("daName");
                                        ldesc.fc = lFCDA.GetAttribute("fc");
                                        lAddr.nDataIndex = DSIndex;
                                        lExtRef.rAddr = lAddr;
                                        lExtRef.rDesc = ldesc;
                                        lExtRef.sFileName = this.FFileName;
                                        if (IsExtRefCTypeSupported(ldesc))  // Пока поддерживаем только Boolean
                                        {
                                            this.FExtRefs.Add(lExtRef);
                                        }
                                        // DSIndex counts every FCDA, supported or not, so
                                        // nDataIndex is the element's position in the whole data
                                        // set. A BOOLEAN third element gets 2 even if the first
                                        // two were skipped.
                                        DSIndex = (UInt16)(DSIndex + 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return this.FExtRefs;
        }

        /// <summary>
        /// Rebuilds all DataSet elements of the selected IED from FDatasets and updates the
        /// data-set limits in Services. Data sets with no elements, or whose LDevice or LN cannot
        /// be found, are not written.
        /// </summary>
        private void UpdateDSConfig()       // Обновить конфигурацию DS в документе
        {
            string lnName;
            int MaxIEDDSElem;
            int itDS;
            XmlNode lLN;

            MaxIEDDSElem = 0;
            // All DataSet elements under every LN0 and LN of the selected IED are removed first and
            // then rebuilt from FDatasets. Any data set not held in FDatasets is lost on save.
            RemoveOldDSes(this.FIEDName);
            for (itDS = 0; itDS < this.FDatasets.Count; itDS++)
            {
                if ((this.FDatasets[itDS].aElements != null) && (this.FDatasets[itDS].aElements.Count > 0)) // Пустые DS не считаем
                {
                    string dsName;

                    // Tracks the largest element count, which becomes the maxAttributes limit
                    // written below.
                    if (MaxIEDDSElem < this.FDatasets[itDS].aElements.Count)
                    {
                        MaxIEDDSElem = this.FDatasets[itDS].aElements.Count;
                    }

                    XmlNode lLD;
                    lLD = GetLDNodeByName(this.FDatasets[itDS].sLDName);
                    if (lLD != null)
                    {
                        XmlElement newDS;
                        XmlNode lChild;

                        dsName = this.FDatasets[itDS].sName;
                        // The part of sName before '$' is the LN name, and the rest becomes the
                        // DataSet name attribute. LLN0$DS1 goes into LN0 as DS1.
                        lnName = NextTextField(ref dsName, '$');

                        lLN = this.GetLNNode(lLD, lnName);
                        if (lLN != null)
                        {
                            lChild = lLN.FirstChild;
                            // New DataSets go before the first child that is not a DataSet.
                            // Because the old ones were removed, this places them at the start of
                            // the LN in FDatasets order: with LN0 children DOI and ReportControl,
                            // DS1 goes before DOI, and DS2 skips DS1 and lands between DS1 and
                            // DOI.
                            for (lChild = lLN.FirstChild; lChild != null; lChild = lChild.NextSibling)
                            {
                                if (lChild.LocalName != "DataSet")
                                {
                                    break;
                                }
                            }

                            newDS = doc.CreateElement("DataSet", SCLNamespacePath);
                            if (lChild != null)
                            {
                                lLN.InsertBefore(newDS, lChild);
                            }
                            else
                            {
                                lLN.AppendChild(newDS);
                            }
                            newDS.SetAttribute("name", dsName);
                            for (int i = 0; i < this.FDatasets[itDS].aElements.Count; i++)
                            {
                                XmlElement newElem;

                                newElem = doc.CreateElement("FCDA", SCLNamespacePath);
                                newDS.AppendChild(newElem);
                                newElem.SetAttribute("ldInst", this.FDatasets[itDS].aElements[i].ldInst);
                                newElem.SetAttribute("lnClass", this.FDatasets[itDS].aElements[i].lnClass);
                                // For an LLN0 element, prefix and lnInst are left out, and an
                                // empty daName is omitted rather than written as an empty
                                // attribute.
                                if (this.FDatasets[itDS].aElements[i].lnClass != "LLN0")
                                {
                                    newElem.SetAttribute("prefix", this.FDatasets[itDS].aElements[i].prefix);
                                    newElem.SetAttribute("lnInst", this.FDatasets[itDS].aElements[i].lnInst);
                                }
                                newElem.SetAttribute("doName", this.FDatasets[itDS].aElements[i].doName);
                                if (this.FDatasets[itDS].aElements[i].daName != "")
                                {
                                    newElem.SetAttribute("daName", this.FDatasets[itDS].aElements[i].daName);
                                }
                                newElem.SetAttribute("fc", this.FDatasets[itDS].aElements[i].fc);
                            }
                        }
                    }
                }
            }

            XmlNode lServices;

            // SelectSingleNode takes the first ConfDataSet under any IED's Services in document
            // order. Its max gets the count of all FDatasets entries, empty ones included, and
            // maxAttributes gets the largest element count.
            lServices = doc.DocumentElement.SelectSingleNode("./scl:IED/scl:Services/scl:ConfDataSet", nsmngr);
            if (lServices != null)
            {
                ((XmlElement)lServices).SetAttribute("max", this.FDatasets.Count.ToString());
                ((XmlElement)lServices).SetAttribute("maxAttributes", MaxIEDDSElem.ToString());
            }
            
            // The DynDataSet max is what remains of MAX_DATASET_COUNT after the current count,
            // e.g. 32 - 5 = 27.
            lServices = doc.DocumentElement.SelectSingleNode("./scl:IED/scl:Services/scl:DynDataSet", nsmngr);
            if (lServices != null)
            {
                ((XmlElement)lServices).SetAttribute("max", (MAX_DATASET_COUNT - this.FDatasets.Count).ToString());
            }
        }

        /// <summary>
        /// Fills the form's tree with the selected IED, its LDevices and their LNs, and below each
        /// LN the DOs, SDOs, DAs and BDAs reached through type references in DataTypeTemplates. It
        /// also passes the distinct RCB locations to the form.
        /// </summary>
        private void BuildDataTree(DSEditor form)       // Построить дерево в форме
        {
            string lnType;
            XmlNode serverNode;
            TreeView lTree;
            TreeNode lIEDNode;

            lTree = form.GetTreeView();
            lTree.Nodes.Clear();

            lIEDNode = new TreeNode(this.FIEDName);
            lTree.Nodes.Add(lIEDNode);
            lIEDNode.ImageIndex = (int)ICDDataNodeTypes.eIEDNode;
            lIEDNode.SelectedImageIndex = (int)ICDDataNodeTypes.eIEDNode;

            List<string> sLNList;
            
            sLNList = new List<string>();
            // Each RCB location is added once, in the order it first appears in FRCBs.
            for (int itRcb = 0; itRcb < this.FRCBs.Count; itRcb++)
            {
                if (sLNList.IndexOf(this.FRCBs[itRcb].sLocation) == -1)
                {
                    sLNList.Add(this.FRCBs[itRcb].sLocation);
                }
            }
            form.AddLNList(sLNList);
            
            serverNode = GetServerNode(this.FIEDName);
            if (serverNode != null)
            {
                foreach (XmlNode lLDNode in serverNode.SelectNodes("./scl:LDevice", nsmngr))
                {
                    string LDeviceName;
                    TreeNode LDNode;

                    LDeviceName = ((XmlElement)lLDNode).GetAttribute("inst");
                    LDNode = new TreeNode(LDeviceName);
                    lIEDNode.Nodes.Add(LDNode);
                    LDNode.ImageIndex = (int)ICDDataNodeTypes.eLDNode;
                    LDNode.SelectedImageIndex = (int)ICDDataNodeTypes.eLDNode;

                    foreach (XmlNode lLNNode in lLDNode.SelectNodes("./scl:LN0", nsmngr).Cast<XmlNode>().Concat(lLDNode.SelectNodes("./scl:LN", nsmngr).Cast<XmlNode>()))
                    {
                        TreeNode lLN;
                        string lLNClass, lLNInst;

                        lLNClass = ((XmlElement)lLNNode).GetAttribute("lnClass");
                        lLNInst = ((XmlElement)lLNNode).GetAttribute("inst");
                        lLN = new TreeNode(((XmlElement)lLNNode).GetAttribute("prefix") + lLNClass + lLNInst);
                        LDNode.Nodes.Add(lLN);
                        lLN.ImageIndex = (int)ICDDataNodeTypes.eLNNode;
                        lLN.SelectedImageIndex = (int)ICDDataNodeTypes.eLNNode;
                        lnType = ((XmlElement)lLNNode).GetAttribute("lnType");
                        AddSubElementsToTree(lTree, lLN, GetTypeNode(lnType, "LNodeType"));
                    }
                }
            }
        }

        /// <summary>
        /// An element counts as an array when it has a count attribute, whatever its value.
        /// </summary>
        private bool IsArrayNode(XmlElement node)   // Проверяет, является ли узел массивом
        {
            return node.HasAttribute("count");
        }
            
        /// <summary>
        /// A count that is not an integer gives 0, since int.TryParse sets its out value to 0 on
        /// failure.
        /// </summary>
        private int GetArraySize(XmlElement node)   // Возвращает размер массива
        {
            int lResult;
            
            lResult = 0;
            if (node.HasAttribute("count"))
            {
                int.TryParse(node.GetAttribute("count"), out lResult);
            }
            return lResult;
        }

        /// <summary>
        /// Adds one tree node per DO, SDO, DA or BDA child of a type node, then recurses into the
        /// DOType or DAType named by its type attribute. Other children are skipped, and recursion
        /// ends where GetTypeNode finds no template, as for basic types. Arrays get [count], and DA
        /// labels add the fc, e.g. stVal (ST) or mag [3] (MX).
        /// </summary>
        private void AddSubElementsToTree(TreeView tv, TreeNode tn, XmlNode parent) // Добавить данные в выбираемый элемент дерева
        {
            if (parent != null)
            {
                for (XmlNode subNode = parent.FirstChild; subNode != null; subNode = subNode.NextSibling)
                {
                    switch (subNode.LocalName)
                    {
                        case "DO":
                            {
                                TreeNode currentNode;
                                string sName, elType;
                                int arraySize;

                                if (IsArrayNode((XmlElement)subNode))
                                {
                                    sName = ((XmlElement)subNode).GetAttribute("name");
                                    arraySize = GetArraySize((XmlElement)subNode);
                                    currentNode = new TreeNode(sName + " [" + arraySize.ToString() + "]");
                                }
                                else
                                {
                                    currentNode = new TreeNode(((XmlElement)subNode).GetAttribute("name"));
                                }
                                tn.Nodes.Add(currentNode);      // Узел добавляем сразу, остальное уже в обработанных, потомках.
                                currentNode.ImageIndex = (int)ICDDataNodeTypes.eDONode;
                                currentNode.SelectedImageIndex = (int)ICDDataNodeTypes.eDONode;
                                elType = ((XmlElement)subNode).GetAttribute("type");
                                AddSubElementsToTree(tv, currentNode, GetTypeNode(elType, "DOType"));
                                break;
                            }
                        case "SDO":
                            {
                                TreeNode currentNode;
                                string sName, elType;
                                int arraySize;

                                if (IsArrayNode((XmlElement)subNode))
                                {
                                    sName = ((XmlElement)subNode).GetAttribute("name");
                                    arraySize = GetArraySize((XmlElement)subNode);
                                    currentNode = new TreeNode(sName + " [" + arraySize.ToString() + "]");
                                }
                                else
                                {
                                    currentNode = new TreeNode(((XmlElement)subNode).GetAttribute("name"));
                                }
                                tn.Nodes.Add(currentNode);      // Узел добавляем сразу, остальное уже в обработанных, потомках.
                                currentNode.ImageIndex = (int)ICDDataNodeTypes.eSDONode;
                                currentNode.SelectedImageIndex = (int)ICDDataNodeTypes.eSDONode;
                                elType = ((XmlElement)subNode).GetAttribute("type");
                                AddSubElementsToTree(tv, currentNode, GetTypeNode(elType, "DOType"));
                                break;
                            }
                        case "DA":
                            {
                                TreeNode currentNode;
                                string elType, daName, daFc;

                                daFc = ((XmlElement)subNode).GetAttribute("fc");
                                if (IsArrayNode((XmlElement)subNode))
                                {
                                    daName = ((XmlElement)subNode).GetAttribute("name") + " [" + GetArraySize((XmlElement)subNode).ToString() + "] (" + daFc + ")";
                                    currentNode = new TreeNode(daName);
                                }
                                else
                                {
                                    currentNode = new TreeNode(((XmlElement)subNode).GetAttribute("name") + " (" + daFc + ")");
                                }
                                tn.Nodes.Add(currentNode);      // Узел добавляем сразу, остальное уже в обработанных, потомках.
                                currentNode.ImageIndex = (int)ICDDataNodeTypes.eDANode;
                                currentNode.SelectedImageIndex = (int)ICDDataNodeTypes.eDANode;
                                elType = ((XmlElement)subNode).GetAttribute("type");
                                AddSubElementsToTree(tv, currentNode, GetTypeNode(elType, "DAType"));
                                break;
                            }
                        case "BDA":
                            {
                                TreeNode currentNode;
                                string elType, daName;

                                if (IsArrayNode((XmlElement)subNode))
                                {
                                    daName = ((XmlElement)subNode).GetAttribute("name") + " [";
                                    daName += GetArraySize((XmlElement)subNode).ToString();
                                    daName += "]";
                                    currentNode = new TreeNode(daName);
                                }
                                else
                                {
                                    currentNode = new TreeNode(((XmlElement)subNode).GetAttribute("name"));
                                }
                                tn.Nodes.Add(currentNode);      // Узел добавляем сразу, остальное уже в обработанных, потомках.
                                currentNode.ImageIndex = (int)ICDDataNodeTypes.eBDANode;
                                currentNode.SelectedImageIndex = (int)ICDDataNodeTypes.eBDANode;
                                elType = ((XmlElement)subNode).GetAttribute("type");
                                AddSubElementsToTree(tv, currentNode, GetTypeNode(elType, "DAType"));
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the data-set editor for a new data set and appends the result, returning its
        /// index. When FDatasets already holds MAX_DATASET_COUNT entries the dialog is not shown;
        /// -1 is also returned when the editor's AddDataset gives false. The form is disposed in
        /// every case.
        /// </summary>
        public int AddDataset()      // Добавить dataset с помощью диалога
        {
            int lResult;
            DSEditor f;
            List<string> dList;

            lResult = -1;
            f = new DSEditor();
            dList = new List<string>();
            // Existing references in the form LD/LN$name are handed to the form before it is
            // shown.
            for (int i = 0; i < this.FDatasets.Count; i++)
            {
                dList.Add(this.FDatasets[i].sLDName + "/" + this.FDatasets[i].sName);
            }
            if (this.FDatasets.Count < MAX_DATASET_COUNT)
            {
                f.SetPresentDSList(dList);
                BuildDataTree(f);
                if (f.AddDataset())
                {
                    TDatasetConfig val;

                    val = f.GetDatasetConfig();
                    this.FDatasets.Add(val);
                    lResult = this.FDatasets.Count - 1;
                }
                else
                {
                    lResult = -1;
                }
            }
            f.Dispose();
            return lResult;
        }

        /// <summary>
        /// Opens the editor on the data set at idx, passing every other data set's reference but
        /// not its own. The stored entry is replaced only when the editor's EditDataset returns
        /// true; otherwise the result is false.
        /// </summary>
        public bool EditDataset(int idx)        // Редактирование dataset
        {
            bool lResult;

            lResult = false;
            if (idx < this.FDatasets.Count)
            {
                DSEditor f;
                List<string> dList;

                f = new DSEditor();
                dList = new List<string>();
                for (int i = 0; i < this.FDatasets.Count; i++)
                {
                    if (i != idx)
                    {
                        dList.Add(this.FDatasets[i].sLDName + "/" + this.FDatasets[i].sName);
                    }
                }
                f.SetPresentDSList(dList);
                BuildDataTree(f);

                TDatasetConfig val;

                val = this.FDatasets[idx];
                if (f.EditDataset(val))
                {
                    val = f.GetDatasetConfig();
                    this.FDatasets[idx] = val;
                    lResult = true;
                }
                f.Dispose();
            }
            return lResult;
        }

        /// <summary>
        /// Appends a copy of the data set at idx under a new name with one extra character, tried
        /// from 1 to 9 and then A to Z until no data set in the same LDevice has it. LLN0$DS1
        /// becomes LLN0$DS11, or LLN0$DS12 if that exists. Nothing is added at MAX_DATASET_COUNT or
        /// for an idx past the end.
        /// </summary>
        public int CopyDataset(int idx)     // Копирование dataset
        {
            int lResult;

            lResult = -1;
            if (idx < this.FDatasets.Count && this.FDatasets.Count < MAX_DATASET_COUNT)
            {
                TDatasetConfig val;

                val = FDatasets[idx];
                string sName = val.sName;
                // A 64-character name loses its last character first, so the base plus one suffix
                // character is still 64 long.
                if (sName.Length == 64)
                {
                    sName = sName.Remove(sName.Length - 1);
                }
                string baseName = sName;
                string suffixes = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                // If all 35 suffixes are taken, the loop ends and the Z form is used anyway.
                for (int i = 0; i < suffixes.Length; i++)
                {
                    char c = suffixes[i];
                    sName = baseName + c.ToString();
                    bool nameFound = false;
                    for (int j = 0; j < FDatasets.Count; j++)
                    {
                        if ((this.FDatasets[j].sLDName == val.sLDName) && (this.FDatasets[j].sName == sName))
                        {
                            nameFound = true;
                        }
                    }
                    if (!nameFound)
                    {
                        break;
                    }
                }
                // This is a struct copy, so the new entry's aElements refers to the same List
                // object as the source's.
                val.sName = sName;
                this.FDatasets.Add(val);
                lResult = this.FDatasets.Count - 1;
            }
            return lResult;
        }

        /// <summary>
        /// Removes the data set at idx and returns false for an idx at or past the count. The XML
        /// keeps the old DataSet until the next write-back.
        /// </summary>
        public bool DeleteDataset(int idx)      // Удалить заданный DataSet
        {
            if (idx < this.FDatasets.Count)
            {
                this.FDatasets.RemoveAt(idx);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads another SCL file, restricted to this device type, and takes its IED name,
        /// addresses, data sets and RCBs into this object. Returns 0 on success and -1 when that
        /// file has no IED of the type. Returns -2 when its type came out empty, that is, when its
        /// selection form gave -1 or no IED matched an empty filter.
        /// </summary>
        public int ConfigureWithFile(string aPath, List<string> sntpServers, List<string> dnsServers)   // Считать настройки из файла
        {
            int lResult;
            ICDParser lICDFile;

            lICDFile = new ICDParser(aPath, this.FDeviceType);

            if (sntpServers != null)
            {
                // The other file's SNTP servers are appended before the outcome is known, so they
                // are added even when the method returns -1 or -2.
                sntpServers.AddRange(lICDFile.FSntpServers);
            }

            if (lICDFile.IEDName != "")
            {
                // The setter first renames this document's IED and ConnectedAP to the new name.
                // IsFCDAListOK below resolves elements through GetIEDNode(FIEDName), so it depends
                // on finding the renamed nodes.
                this.IEDName = lICDFile.IEDName;
                this.IPAddress = lICDFile.IPAddress;
                this.GWAddress = lICDFile.GWAddress;
                this.IPMask = lICDFile.IPMask;
                this.SNTPAddress = lICDFile.SNTPAddress;

                // All current data sets are dropped. The other file's data sets are then added
                // back only while fewer than MAX_DATASET_COUNT are held, and only when every one
                // of their elements exists in this document's model.
                for (int itDS = this.FDatasets.Count - 1; itDS >= 0; itDS--)
                {
                    this.FDatasets.RemoveAt(itDS);
                }
                for (int itTargetDSet = 0; itTargetDSet < lICDFile.FDatasets.Count; itTargetDSet++)
                {
                    TDatasetConfig newDS;

                    if (this.FDatasets.Count >= ICDParser.MAX_DATASET_COUNT)
                    {
                        continue;
                    }
                    newDS = lICDFile.FDatasets[itTargetDSet];
                    if (this.IsFCDAListOK(newDS.aElements))
                    {
                        this.FDatasets.Add(newDS);
                    }
                }
                for (int itRcb = 0; itRcb < lICDFile.FRCBs.Count; itRcb++)
                {
                    // RCBs are taken over by position: entry i replaces this object's entry i only
                    // when both have the same name and location. Any difference in order between
                    // the files leaves those RCBs unchanged.
                    if (itRcb < FRCBs.Count && FRCBs[itRcb].sName == lICDFile.FRCBs[itRcb].sName && FRCBs[itRcb].sLocation == lICDFile.FRCBs[itRcb].sLocation)
                    {
                        FRCBs[itRcb] = lICDFile.FRCBs[itRcb];
                    }
                }
                lResult = 0;
            }
            else if (lICDFile.FDeviceType == "")
            {
                lResult = -2;
            }
            else
            {
                lResult = -1;
            }

            return lResult;
        }
                
        /// <summary>
        /// Compares sName with the LD/LN$name form that GetDSName produces. A plain data set name
        /// therefore never matches, and empty data sets are never found.
        /// </summary>
        public bool DatasetExists(string sName)        // Проверка существования DataSet с заданным именем
        {
            for (int i = 0; i < FDatasets.Count; i++)
            {
                if (this.GetDSName(i) == sName)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Returns the first AccessPoint/Server of the named IED, or null when the IED or its
        /// Server is missing.
        /// </summary>
        private XmlNode GetServerNode(string sIEDName)        // Получить Server
        {
            XmlNode currIEDNode;

            currIEDNode = GetIEDNode(sIEDName);
            if (currIEDNode != null)
            {
                currIEDNode = currIEDNode.SelectSingleNode("./scl:AccessPoint/scl:Server", nsmngr);
            }

            return currIEDNode;
        }

        /// <summary>
        /// Linear search, by id, of the DataTypeTemplates children of the given kind, such as
        /// DOType. Returns null when no template has that id.
        /// </summary>
        private XmlNode GetTypeNode(string sTypeName, string sKind)        // Получить узел типа по значению "id"
        {
            XmlNodeList lNodes;

            lNodes = doc.DocumentElement.SelectNodes("./scl:DataTypeTemplates/scl:" + sKind, nsmngr);

            foreach (XmlNode node in lNodes)
            {
                if (((XmlElement)node).GetAttribute("id") == sTypeName)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Display form LD/LN.DO.DA (FC): LD0, MMXU1, TotW, mag.f and MX give LD0/MMXU1.TotW.mag.f
        /// (MX). Without a daName, the part after the DO is left out.
        /// </summary>
        public static string FCDAToName(TFCDADesc sFCDA)   // Получить имя FCDA для отображения
        {
            string lResult;

            lResult = sFCDA.ldInst + "/" + sFCDA.prefix + sFCDA.lnClass + sFCDA.lnInst +
                "." + sFCDA.doName;
            if (sFCDA.daName != "")
            {
                lResult = lResult + "." + sFCDA.daName;
            }
            lResult = lResult + " (" + sFCDA.fc + ")";

            return lResult;
        }

        /// <summary>
        /// Accepts 1 to 64 characters, the first a letter or '_' and the rest letters, digits or
        /// '_'. char.IsLetter and IsLetterOrDigit accept any Unicode letter or digit, not only
        /// ASCII, and a null val throws.
        /// </summary>
        public static bool CheckIEDName(string val)  // Проверяет корректность ввода значения ied
        {
            if ((val.Length == 0) || (val.Length > 64)) // Длина: не более 64 символов
            {
                return false;
            }

            if (!char.IsLetter(val[0]) && (val[0] != '_')) // Первый символ буквенный или нижнее подчеркивание
            {
                return false;
            }

            for (int i = 1; i < val.Length; i++)
            {
                if (!char.IsLetterOrDigit(val[i]) && (val[i] != '_')) // Остальные: буквы, цифры или нижнее подчеркивание
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rules as CheckIEDName, applied to a data set name.
        /// </summary>
        public static bool CheckDSName(string val)  // Проверяет корректность ввода значения
        {
            if ((val.Length == 0) || (val.Length > 64)) // Длина: не более 64 символов
            {
                return false;
            }

            if (!char.IsLetter(val[0]) && (val[0] != '_')) // Первый символ буквенный или нижнее подчеркивание
            {
                return false;
            }

            for (int i = 1; i < val.Length; i++)
            {
                if (!char.IsLetterOrDigit(val[i]) && (val[i] != '_')) // Остальные: буквы, цифры или нижнее подчеркивание
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Packed IP with the first octet in the high byte. It reaches the document only when an
        /// Update or Save method runs UpdateAddresses.
        /// </summary>
        public UInt32 IPAddress 
        {
            get { return this.FIPAddress; }
            set { this.FIPAddress = value; }
        }

        /// <summary>
        /// Packed gateway address, written back into the IP-GATEWAY parameter by UpdateAddresses.
        /// </summary>
        public UInt32 GWAddress 
        {
            get { return this.FGWAddress; }
            set { this.FGWAddress = value; }
        }

        /// <summary>
        /// Packed subnet mask, written back into the IP-SUBNET parameter by UpdateAddresses.
        /// </summary>
        public UInt32 IPMask 
        {
            get { return this.FIPMask; }
            set { this.FIPMask = value; }
        }

        /// <summary>
        /// This class neither reads it from nor writes it to the document; ConfigureWithFile copies
        /// it from the other parser.
        /// </summary>
        public UInt32 SNTPAddress 
        {
            get { return this.FSNTPAddress; }
            set { this.FSNTPAddress = value; }
        }

        /// <summary>
        /// Returns 64 minus the longest LDevice inst found under any IED in the document, so the
        /// result plus that inst length is 64. A longest inst of 11 characters gives 53, and an
        /// inst of 64 or more characters gives 0.
        /// </summary>
        public int GetIEDNameLimit() // Получить ограничения на длину названия для устройства
        {
            int lResult;
            int maxLDNameLength;

            maxLDNameLength = 0;

            foreach (XmlNode lLDNode in doc.DocumentElement.SelectNodes("./scl:IED/scl:AccessPoint/scl:Server/scl:LDevice", nsmngr))
            {
                if (((XmlElement)lLDNode).GetAttribute("inst").Length > maxLDNameLength)
                {
                    maxLDNameLength = ((XmlElement)lLDNode).GetAttribute("inst").Length;
                }
            }
            lResult = 64;

            if (lResult > maxLDNameLength)
            {
                return lResult - maxLDNameLength;
            }
            else
            {
                return 0;
            }
        }
    }
}
