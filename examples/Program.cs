using System;
using System.Windows.Forms;

namespace CBMCfg.Example
{
    /// <summary>
    /// CBMCfg.Example MODEL ARCHIVE [DEVICE]: loads the SCL model, prints what it holds, opens the
    /// data set editor, packs the model into the project archive and loads it back, and, with a
    /// device address (host:port), sends model.cid to the device and gets it back.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CBMCfg.Example MODEL ARCHIVE [DEVICE]");
                return 2;
            }

            // The library parents its message boxes to the first open form: the main window.
            var mainForm = new Form { Text = "CBMCfg example" };
            mainForm.Show();

            var model = new ICDParser(args[0]);
            Console.WriteLine($"IED {model.IEDName}, type {model.DeviceType}");
            Console.WriteLine($"IP {ICDParser.IPToString(model.IPAddress)}, mask {ICDParser.IPToString(model.IPMask)}, gateway {ICDParser.IPToString(model.GWAddress)}");
            for (int i = 0; i < model.GetDatasetCount(); i++)
            {
                Console.WriteLine($"Data set {model.GetDSName(i)}: {string.Join(", ", model.GetDataset(i).aElements.ConvertAll(ICDParser.FCDAToName))}");
            }
            for (int i = 0; i < model.GetRCBCount(); i++)
            {
                TRCBConfig rcb = model.GetRCB(i);
                Console.WriteLine($"RCB {rcb.sLocation}.{rcb.sName}: data set {rcb.sDatSetName}, triggers 0x{rcb.nTrigOpts:X}, fields 0x{rcb.nOptFields:X}, buffered {rcb.bBuffered}");
            }
            for (int i = 0; i < model.GetGCBCount(); i++)
            {
                TGCBConfig gcb = model.GetGCB(i);
                Console.WriteLine($"GCB {gcb.sLocation}.{gcb.sName}: data set {gcb.sDatSetName}, MAC {ICDParser.MACToString(gcb.nMAC)}, APPID {gcb.nAppId:X4}");
            }
            foreach (TExtRefConfig input in model.GetExtRefConfig(model.IEDName))
            {
                Console.WriteLine($"GOOSE input {input.rDesc.gcbRef} [{input.rAddr.nDataIndex}] {input.rDesc.doName}.{input.rDesc.daName}");
            }

            int idx = model.AddDataset();
            Console.WriteLine($"AddDataset returned {idx}" + (idx == -1 ? "" : $": {model.GetDSName(idx)}"));

            string text = model.SaveToString();
            var archive = new ProjectArchive { ICDImage = text };
            var loaded = new ProjectArchive();
            bool same = archive.Save(args[1]) && loaded.Load(args[1]) && loaded.ICDImage == text;
            Console.WriteLine($"Project archive {args[1]}: {(same ? "saved and loaded" : "failed")}");

            if (args.Length > 2)
            {
                bool sent = new CommProgressForm(args[2], "", "").SendFile("model.cid", text);
                bool back = sent && new CommProgressForm(args[2], "", "").GetFile("model.cid", out string contents) && contents == text;
                Console.WriteLine($"Device {args[2]}: {(back ? "model.cid sent and got back" : "transfer failed")}");
            }
            return 0;
        }
    }
}
