/*
 * Exercises ICDParser against sample.icd. It covers loading an IED by device type or by a choice
 * in a dialog, and editing addresses, report and GOOSE control blocks and datasets. It also covers
 * saving to text, a list or a file and reloading, merging another file with ConfigureWithFile, and
 * the static name and value converters. Tests that open a modal dialog run inside Gui.Run: they
 * arm Gui.Steps before the call that shows the dialog and call Gui.Check after it returns. Most
 * tests edit a fresh model and confirm each change by reloading the saved text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CBMCfg.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Read anew on each use from sample.icd in the working directory, so tests that edit their
        /// own model never share state.
        /// </summary>
        static string Sample => File.ReadAllText("sample.icd");

        /// <summary>
        /// Parses text and keeps the IED of the given device type; with an empty type the choice is
        /// left to the dialog that the GUI tests answer.
        /// </summary>
        static ICDParser Load(string text, string type = "CBM")
        {
            var model = new ICDParser();
            model.FromString(text, type);
            return model;
        }

        /// <summary>
        /// Gives ConfigureWithFile a real path, since it takes a file name rather than text; the
        /// temporary file is left in place.
        /// </summary>
        static string WriteFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Builds a dataset in LD0 under LLN0 with one FCDA per data object, each
        /// GGIO1.&lt;doName&gt;.stVal with functional constraint ST; with no names the element list
        /// is empty.
        /// </summary>
        static TDatasetConfig Dataset(string name, params string[] doNames) => new TDatasetConfig
        {
            sLDName = "LD0",
            sName = "LLN0$" + name,
            aElements = doNames.Select(d => new TFCDADesc { ldInst = "LD0", prefix = "", lnClass = "GGIO", lnInst = "1", doName = d, daName = "stVal", fc = "ST" }).ToList()
        };

        [Fact]
        public void LoadReadsTheChosenIED()
        {
            // The path constructor with type CBM picks CBM1, although the file also holds SRV2, as
            // the dialog tests show.
            var model = new ICDParser("sample.icd", "CBM");

            Assert.Equal("CBM1", model.IEDName);
            Assert.Equal("CBM", model.DeviceType);
            Assert.Equal("192.0.2.10", ICDParser.IPToString(model.IPAddress));
            Assert.Equal("255.255.255.0", ICDParser.IPToString(model.IPMask));
            Assert.Equal("192.0.2.1", ICDParser.IPToString(model.GWAddress));

            // The sample has two datasets, three report control blocks and one GOOSE control
            // block, indexed in file order.
            Assert.Equal(2, model.GetDatasetCount());
            Assert.Equal("LD0/LLN0$Events", model.GetDSName(0));
            TFCDADesc first = model.GetDataset(0).aElements[0];
            Assert.Equal(("LD0", "GGIO", "1", "Ind1", "stVal", "ST"), (first.ldInst, first.lnClass, first.lnInst, first.doName, first.daName, first.fc));

            Assert.Equal(3, model.GetRCBCount());
            TRCBConfig urcb = model.GetRCB(0), brcb = model.GetRCB(1);
            Assert.Equal(("urcbA", "LD0/LLN0", "Events", "CBM1/LLN0$RP$urcbA", 50u, 1000u, false), (urcb.sName, urcb.sLocation, urcb.sDatSetName, urcb.sReportId, urcb.nBuffTm, urcb.nIntegrityPd, urcb.bBuffered));
            // Trigger and optional field options are compared as whole bitmasks, so any flag added
            // or lost changes the value.
            Assert.Equal(2u | 4 | 16 | 32, urcb.nTrigOpts);
            Assert.Equal(2u | 4 | 8 | 16, urcb.nOptFields);
            Assert.Equal(2u | 8, brcb.nTrigOpts);
            Assert.Equal(32u | 64 | 128 | 256, brcb.nOptFields);
            Assert.Equal("LD0/GGIO1", model.GetRCB(2).sLocation);
            // The third block, in GGIO1, has only bit 32 among its trigger options and no optional
            // fields.
            Assert.Equal((32u, 0u), (model.GetRCB(2).nTrigOpts, model.GetRCB(2).nOptFields));

            TGCBConfig gcb = model.GetGCB(0);
            Assert.Equal(1, model.GetGCBCount());
            Assert.Equal(("gcb1", "CBM1_GOOSE", "Events", 2u), (gcb.sName, gcb.sGOOSEID, gcb.sDatSetName, gcb.nConfRev));
            // The MAC is held as a 48-bit number with the first octet in the high byte.
            Assert.Equal(0x010CCD010001UL, gcb.nMAC);
            Assert.Equal(0x3001, gcb.nAppId);

            // The SNTP servers found on loading reach the caller through ConfigureWithFile.
            var sntp = new List<string>();
            new ICDParser("sample.icd", "CBM").ConfigureWithFile("sample.icd", sntp, null);
            Assert.Equal(new[] { "192.0.2.20" }, sntp);
        }

        [Fact]
        public void ChoosingTheSecondIEDLoadsIt()
        {
            Gui.Run(() =>
            {
                string[] offered = null;
                // The step runs once the list dialog opened by Load with an empty type is on top;
                // it records the offered entries, picks the second and confirms.
                Gui.Steps(() =>
                {
                    var list = Gui.Find<ListBox>(Gui.Top, "IEDlistBox");
                    offered = list.Items.Cast<string>().ToArray();
                    list.SelectedIndex = 1;
                    Gui.Click(Gui.Top, "OKbutton");
                });
                ICDParser model = Load(Sample, "");
                // Check after the modal call rethrows any step failure, so an assertion that fails
                // inside the step fails the test.
                Gui.Check();

                // Entries read as name and type, in file order.
                Assert.Equal(new[] { "CBM1 Type:CBM", "SRV2 Type:TIMESRV" }, offered);
                Assert.Equal(("SRV2", "TIMESRV"), (model.IEDName, model.DeviceType));
                Assert.Equal("192.0.2.20", ICDParser.IPToString(model.IPAddress));
            });
        }

        [Fact]
        public void CancelledChoiceLeavesNoIEDAndATypeFilterAsksNothing()
        {
            Gui.Run(() =>
            {
                // Cancelling the choice dialog yields a model with an empty IED name and type
                // rather than an exception.
                Gui.Steps(() => Gui.Click(Gui.Top, "Cancelbutton"));
                ICDParser cancelled = Load(Sample, "");
                Gui.Check();
                Assert.Equal(("", ""), (cancelled.IEDName, cancelled.DeviceType));

                ICDParser filtered = Load(Sample, "TIMESRV");
                // Only the main form is open, which shows that a type matching exactly one IED
                // opens no dialog.
                Assert.Single(Application.OpenForms.Cast<Form>());
                Assert.Equal(("SRV2", "TIMESRV"), (filtered.IEDName, filtered.DeviceType));
            });
        }

        [Fact]
        public void ChangesAreWrittenBack()
        {
            ICDParser model = Load(Sample);
            model.IEDName = "CBM7";
            model.IPAddress = ICDParser.IPFromString("192.0.2.77");
            model.IPMask = ICDParser.IPFromString("255.255.0.0");
            model.GWAddress = ICDParser.IPFromString("192.0.2.254");
            // GetRCB returns a value to edit; nothing reaches the model until SetRCB stores it
            // back at the same index.
            TRCBConfig rcb = model.GetRCB(1);
            rcb.sDatSetName = "Events";
            rcb.sReportId = "CBM7/LLN0$BR$brcbA";
            rcb.nBuffTm = 5;
            rcb.nIntegrityPd = 2000;
            rcb.nConfRev = 4;
            rcb.nTrigOpts = 4 | 16 | 32;
            rcb.nOptFields = 2 | 64;
            model.SetRCB(1, rcb);
            TGCBConfig gcb = model.GetGCB(0);
            gcb.nMAC = 0x010CCD0100FF;
            gcb.nAppId = 0x0ABC;
            gcb.nConfRev = 9;
            model.SetGCB(0, gcb);

            string text = model.SaveToString();
            string path = Path.GetTempFileName();
            model.SaveFile(path);

            // SaveToList holds the same content as SaveToString, one entry per newline-separated
            // line.
            Assert.Equal(text.Split('\n'), model.SaveToList());
            // The GOOSE application id is written as four uppercase hex digits: 0x0ABC becomes
            // 0ABC.
            Assert.Contains("<P type=\"APPID\">0ABC</P>", text);
            // Every changed value must survive both a reload from the text and a reload from the
            // saved file.
            foreach (ICDParser reloaded in new[] { Load(text), new ICDParser(path, "CBM") })
            {
                Assert.Equal("CBM7", reloaded.IEDName);
                Assert.Equal(("192.0.2.77", "255.255.0.0", "192.0.2.254"),
                    (ICDParser.IPToString(reloaded.IPAddress), ICDParser.IPToString(reloaded.IPMask), ICDParser.IPToString(reloaded.GWAddress)));
                TRCBConfig r = reloaded.GetRCB(1);
                Assert.Equal(("Events", "CBM7/LLN0$BR$brcbA", 5u, 2000u, 4u, 4u | 16 | 32, 2u | 64), (r.sDatSetName, r.sReportId, r.nBuffTm, r.nIntegrityPd, r.nConfRev, r.nTrigOpts, r.nOptFields));
                TGCBConfig g = reloaded.GetGCB(0);
                Assert.Equal((0x010CCD0100FFUL, (ushort)0x0ABC, 9u), (g.nMAC, g.nAppId, g.nConfRev));
            }

            // The second IED of the file: it is renamed and readdressed, the first stays as it was.
            ICDParser second = Load(Sample, "TIMESRV");
            second.IEDName = "SRV7";
            second.IPAddress = ICDParser.IPFromString("192.0.2.77");
            text = second.SaveToString();
            // The default type CBM reloads the untouched first IED, and TIMESRV reloads the edited
            // one.
            ICDParser first = Load(text), renamed = Load(text, "TIMESRV");
            Assert.Equal(("CBM1", "192.0.2.10"), (first.IEDName, ICDParser.IPToString(first.IPAddress)));
            Assert.Equal(("SRV7", "192.0.2.77"), (renamed.IEDName, ICDParser.IPToString(renamed.IPAddress)));
        }

        [Fact]
        public void UnbufferedReportsKeepEntryIDAndOverflowAndEmptyTextsDropTheirAttributes()
        {
            ICDParser model = Load(Sample);
            TRCBConfig urcb = model.GetRCB(0);
            // The first block is unbuffered, as LoadReadsTheChosenIED shows; bits 64 and 128 set
            // here, and the empty dataset and report id texts, all come back empty or zero after
            // the reload.
            urcb.nOptFields = 64 | 128;
            urcb.sDatSetName = "";
            urcb.sReportId = "";
            model.SetRCB(0, urcb);

            TRCBConfig reloaded = Load(model.SaveToString()).GetRCB(0);

            Assert.Equal(0u, reloaded.nOptFields);
            Assert.Equal(("", ""), (reloaded.sDatSetName, reloaded.sReportId));
        }

        [Fact]
        public void DatasetsAreManagedInCode()
        {
            ICDParser model = Load(Sample);

            // AddDataset returns true for a new name, and the new dataset follows the two sample
            // datasets at index 2.
            Assert.True(model.AddDataset(Dataset("Status", "Ind1", "Ind2")));
            // GetDatasetIdxByName takes the name without the logical device, while DatasetExists
            // takes the full LD0/ form.
            int idx = model.GetDatasetIdxByName("LLN0$Status");
            Assert.Equal(2, idx);
            Assert.True(model.DatasetExists("LD0/LLN0$Status"));

            // GetDataset hands back a copy: removing an element from it leaves the model at two
            // elements until SetDataset stores it.
            TDatasetConfig ds = model.GetDataset(idx);
            ds.aElements.RemoveAt(1);
            Assert.Equal(2, model.GetDataset(idx).aElements.Count);
            model.SetDataset(idx, ds);
            Assert.Single(model.GetDataset(idx).aElements);

            // A copy gets a numeric suffix, here Status1, and CopyDataset returns its index.
            int copy = model.CopyDataset(idx);
            Assert.Equal("LD0/LLN0$Status1", model.GetDSName(copy));
            // Deleting index 0 removes Events and shifts the remaining datasets down.
            Assert.True(model.DeleteDataset(0));
            Assert.Equal(-1, model.GetDatasetIdxByName("LLN0$Events"));

            // After the reload the order is Measures, Status, Status1, so both the deletion and
            // the copy were saved.
            ICDParser reloaded = Load(model.SaveToString());
            Assert.Equal(new[] { "LD0/LLN0$Measures", "LD0/LLN0$Status", "LD0/LLN0$Status1" },
                Enumerable.Range(0, reloaded.GetDatasetCount()).Select(reloaded.GetDSName));
        }

        [Fact]
        public void DatasetRulesRefuseSkipAndLimit()
        {
            ICDParser model = Load(Sample);

            // A name already in the model is refused.
            Assert.False(model.AddDataset(Dataset("Events", "Ind1")));
            model.AddDataset(Dataset("Events1", "Ind1"));
            // With Events1 already taken, copying Events skips to Events2.
            Assert.Equal("LD0/LLN0$Events2", model.GetDSName(model.CopyDataset(0)));

            // A dataset with no elements is not found by name and not written out. Both index 4
            // and the index past it read as an empty name, deleting there returns false, and
            // GetDataset there throws.
            model.AddDataset(Dataset("Empty"));
            Assert.Equal("", model.GetDSName(4));
            Assert.Equal("", model.GetDSName(5));
            Assert.False(model.DatasetExists("LD0/LLN0$Empty"));
            Assert.DoesNotContain("\"Empty\"", model.SaveToString());
            Assert.False(model.DeleteDataset(5));
            Assert.Throws<IndexOutOfRangeException>(() => model.GetDataset(5));

            // Copying fills the model up to MAX_DATASET_COUNT; at the limit CopyDataset returns -1
            // and the count stays the same.
            while (model.GetDatasetCount() < ICDParser.MAX_DATASET_COUNT)
                Assert.NotEqual(-1, model.CopyDataset(0));
            Assert.Equal(-1, model.CopyDataset(0));
            Assert.Equal(ICDParser.MAX_DATASET_COUNT, model.GetDatasetCount());
        }

        [Fact]
        public void DatasetOfAnotherLNIsWrittenOnceThere()
        {
            ICDParser model = Load(Sample);
            TDatasetConfig ds = Dataset("InGGIO", "Ind1");
            // The name before $ places the dataset in GGIO1 instead of LLN0.
            ds.sName = "GGIO1$InGGIO";
            model.AddDataset(ds);
            // The dataset must not be written a second time by a repeated save, so the second save
            // is the one checked.
            model.SaveToString();

            ICDParser reloaded = Load(model.SaveToString());
            Assert.Equal("LD0/GGIO1$InGGIO", reloaded.GetDSName(2));
            Assert.Single(reloaded.SaveToList(), line => line.Contains("<DataSet name=\"InGGIO\">"));
        }

        [Fact]
        public void ConfigureWithFileCopiesWhatResolves()
        {
            // A copy of the sample with a new IED name, IP address, gateway and buffer time, plus
            // a Ghost dataset whose only FCDA names Ind9; the trailing < limits the gateway
            // replacement to an element value that is exactly 192.0.2.1.
            string other = Sample.Replace("CBM1", "CBM9").Replace("192.0.2.10", "192.0.2.90").Replace("192.0.2.1<", "192.0.2.9<")
                .Replace("bufTime=\"50\"", "bufTime=\"77\"")
                .Replace("<DataSet name=\"Measures\">", "<DataSet name=\"Ghost\"><FCDA ldInst=\"LD0\" prefix=\"\" lnClass=\"GGIO\" lnInst=\"1\" doName=\"Ind9\" daName=\"stVal\" fc=\"ST\" /></DataSet><DataSet name=\"Measures\">");
            ICDParser model = Load(Sample);
            // Mine exists only in this model, to see whether it survives the merge.
            model.AddDataset(Dataset("Mine", "Ind1"));
            var sntp = new List<string> { "192.0.2.5" };

            // A return of zero means the merge was accepted.
            Assert.Equal(0, model.ConfigureWithFile(WriteFile(other), sntp, null));

            Assert.Equal("CBM9", model.IEDName);
            Assert.Equal(("192.0.2.90", "192.0.2.9"), (ICDParser.IPToString(model.IPAddress), ICDParser.IPToString(model.GWAddress)));
            // Afterward only Events and Measures remain: neither Mine nor Ghost is kept.
            Assert.Equal(new[] { "LD0/LLN0$Events", "LD0/LLN0$Measures" }, Enumerable.Range(0, model.GetDatasetCount()).Select(model.GetDSName));
            Assert.Equal(77u, model.GetRCB(0).nBuffTm);
            // The SNTP server from the file is appended after the entry already in the list.
            Assert.Equal(new[] { "192.0.2.5", "192.0.2.20" }, sntp);
        }

        [Fact]
        public void ConfigureWithFileRefusesAnotherTypeAndACancelledChoice()
        {
            Gui.Run(() =>
            {
                ICDParser model = Load(Sample);
                // A file with no IED of type CBM returns -1 without opening a dialog.
                Assert.Equal(-1, model.ConfigureWithFile(WriteFile(Sample.Replace("type=\"CBM\"", "type=\"OTHER\"")), null, null));

                Gui.Steps(() => Gui.Click(Gui.Top, "Cancelbutton"));
                // Replacing TIMESRV makes both IEDs of type CBM, so a choice dialog opens; the
                // step cancels it and the call returns -2.
                int result = model.ConfigureWithFile(WriteFile(Sample.Replace("TIMESRV", "CBM")), null, null);
                Gui.Check();
                Assert.Equal(-2, result);
                // Neither refused merge changes the model as loaded.
                Assert.Equal(("CBM1", 2), (model.IEDName, model.GetDatasetCount()));
            });
        }

        [Fact]
        public void GooseInputsAreTheOtherIEDsBooleans()
        {
            // Each input of CBM1 resolves to SRV2's GOOSE block; the data indexes are 0 and 2, not
            // consecutive.
            List<TExtRefConfig> inputs = Load(Sample).GetExtRefConfig("CBM1");

            Assert.Equal(new[] { ("Ind1", (ushort)0), ("Ind2", (ushort)2) }, inputs.Select(i => (i.rDesc.doName, i.rAddr.nDataIndex)));
            foreach (TExtRefConfig input in inputs)
            {
                Assert.Equal(("SRV2", "SRV2GOOSE1/LLN0.gcbSrv", "stVal"), (input.rDesc.iedName, input.rDesc.gcbRef, input.rDesc.daName));
                Assert.Equal((0x010CCD01002AUL, (ushort)0x300A, 5u, "SRV2_GOOSE", "GooseDS"), (input.rAddr.nMAC, input.rAddr.nAppId, input.rAddr.nConfRev, input.rAddr.sGOOSEID, input.rAddr.sDatSetName));
            }
        }

        [Fact]
        public void NamesAndValuesConvert()
        {
            Assert.Equal(58, Load(Sample).GetIEDNameLimit());
            // MACToString defaults to '-' separators and uppercase hex, and MACFromString accepts
            // lowercase hex with the given separator.
            Assert.Equal("01-0C-CD-01-00-2A", ICDParser.MACToString(0x010CCD01002A));
            Assert.Equal("01:0C:CD:01:00:2A", ICDParser.MACToString(0x010CCD01002A, ':'));
            Assert.Equal(0x010CCD01002AUL, ICDParser.MACFromString("01:0c:cd:01:00:2a", ':'));
            Assert.Equal(0xC000020AU, ICDParser.IPFromString("192.0.2.10"));
            Assert.Equal("192.0.2.10", ICDParser.IPToString(0xC000020A));

            var fcda = new TFCDADesc { ldInst = "LD0", prefix = "Q0", lnClass = "XCBR", lnInst = "1", doName = "Pos", daName = "stVal", fc = "ST" };
            // FCDAToName writes ld/prefix+class+inst.do.da (fc) and drops the .da part when daName
            // is empty.
            Assert.Equal("LD0/Q0XCBR1.Pos.stVal (ST)", ICDParser.FCDAToName(fcda));
            fcda.daName = "";
            Assert.Equal("LD0/Q0XCBR1.Pos (ST)", ICDParser.FCDAToName(fcda));

            // GetLNParts splits a logical node name into prefix, class and instance; LLN0 has
            // neither a prefix nor an instance.
            ICDParser.GetLNParts("Q0XCBR12", out string prefix, out string lnClass, out string inst);
            Assert.Equal(("Q0", "XCBR", "12"), (prefix, lnClass, inst));
            ICDParser.GetLNParts("LLN0", out prefix, out lnClass, out inst);
            Assert.Equal(("", "LLN0", ""), (prefix, lnClass, inst));

            // Underscores and trailing digits are allowed in both kinds of name.
            Assert.True(ICDParser.CheckIEDName("CBM_1"));
            Assert.True(ICDParser.CheckDSName("_Events2"));
        }

        /// <summary>
        /// An empty name, a leading digit and a hyphen are each refused by both checks.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("1abc")]
        [InlineData("ab-c")]
        public void NameRulesRefuse(string name)
        {
            Assert.False(ICDParser.CheckIEDName(name));
            Assert.False(ICDParser.CheckDSName(name));
        }

        [Fact]
        public void NamesMayHaveUpTo64Characters()
        {
            // N followed by 63 digits is 64 characters and passes both checks; one more character
            // fails both.
            string name = "N" + new string('1', 63);
            Assert.True(ICDParser.CheckIEDName(name) && ICDParser.CheckDSName(name));
            Assert.False(ICDParser.CheckIEDName(name + "1") || ICDParser.CheckDSName(name + "1"));
        }
    }
}
