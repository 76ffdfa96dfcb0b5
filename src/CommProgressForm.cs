/*
 * Shows a borderless modal progress window while file transfers over HTTP, or a UDP broadcast
 * scan, run on a BackgroundWorker. GetFile, SendFile and DetectDevices each set the label and
 * start a worker. The worker does the network work off the UI thread and leaves its outcome in a
 * shared field: data, result, devlist or failReason. The public call then blocks in ShowDialog
 * until the worker's completion handler turns that outcome into OK or Cancel and closes the form.
 * Only then does the public call read the field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace CBMCfg
{
    public partial class CommProgressForm : Form
    {
        /// <summary>
        /// Device address placed between the protocol prefix and /cb/ to form every file URL.
        /// </summary>
        private string host;
        private string user;
        private string password;
        /// <summary>
        /// Filled by the read worker and read by GetFile after the dialog closes; an empty string
        /// doubles as the failure marker.
        /// </summary>
        private string data;
        /// <summary>
        /// Set by the write and detection workers and checked in their completion handlers.
        /// </summary>
        private bool result;
        /// <summary>
        /// Last exception message from a read or write, appended to the failure message boxes.
        /// </summary>
        private string failReason;
        private List<string> devlist;
        const string protocol = "http://";

        const int MAX_DEVICES = 100;

        public CommProgressForm(string ip, string usr, string pwd)
        {
            InitializeComponent();
            host = ip;
            user = usr;
            password = pwd;
            devlist = new List<string>();
        }
        public CommProgressForm()
        {
            InitializeComponent();
            host = "";
            user = "";
            password = "";
            devlist = new List<string>();
        }

        private string ReadFromDeviceToString(string fileName, bool ignoreExceptions = false)
        {
            string result;
            RestClient rest = new RestClient($"{protocol}{host}/cb/{fileName}", HttpVerb.GET);
            try
            {
                result = rest.MakeRequest();
            } catch(Exception e)
            {
                result = "";
                // Errors are not rethrown; the message is kept for the failure box that GetFile
                // shows unless the caller asked to ignore it.
                failReason = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Runs the GET on a worker so the modal dialog stays responsive; the completion handler
        /// closes the form with OK only when non-empty text came back.
        /// </summary>
        private void ReadFromDevice(string file, bool ignoreException)
        {
            var bgw = new BackgroundWorker();
            data = "";
            bgw.WorkerReportsProgress = true;
            progressBar.Value = 100;

            bgw.DoWork += (_, __) =>
            {
                bgw.ReportProgress(50);
                data = ReadFromDeviceToString(file, ignoreException);
                bgw.ReportProgress(100);
            };
            bgw.ProgressChanged += (_, args) => { progressBar.Value = args.ProgressPercentage; };
            bgw.RunWorkerCompleted += (_, __) =>
            {
                if (data != "") DialogResult = DialogResult.OK;
                else DialogResult = DialogResult.Cancel;
                Close();
            };

            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Returns true with the body in contents, or false with contents null; a failure box
        /// appears unless ignoreException is set. The worker is started first because ShowDialog
        /// blocks until the worker's completion handler closes the form.
        /// </summary>
        public bool GetFile(string file, out string contents, bool ignoreException = false)
        {
            contents = null;

            descriptionLabel.Text = $"Receiving file: {file}";

            ReadFromDevice(file, ignoreException);

            if (ShowDialog() == DialogResult.OK)
            {
                contents = data;
                return true;
            }
            if (!ignoreException)
                MessageBoxEx.Show(Application.OpenForms[0],
                    $"Failed to get {file} from the device\n" + failReason,
                    Application.OpenForms[0].Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        /// <summary>
        /// Returns true when the POST succeeds; on failure it always shows a message box with
        /// failReason, with no quiet option as in GetFile.
        /// </summary>
        public bool SendFile(string file, string contents)
        {
            descriptionLabel.Text = $"Sending file: {file}";
            WriteFileToDevice(file, contents);
            if (ShowDialog() == DialogResult.OK)
            {
                return true;
            }
            MessageBoxEx.Show(Application.OpenForms[0],
                $"Failed to send {file} to the device\n" + failReason,
                Application.OpenForms[0].Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        /// <summary>
        /// Sends contents as the POST body to the same /cb/ URL scheme; returns false and keeps the
        /// exception message when the request throws.
        /// </summary>
        private bool WriteStringToDevice(string fileName, string contents)
        {
            bool result = true;
            RestClient rest = new RestClient($"{protocol}{host}/cb/{fileName}", HttpVerb.POST);
            rest.PostData = contents;
            try
            {
                rest.MakeRequest();
            } catch(Exception e)
            {
                result = false;
                failReason = e.Message;
            }

            return result;
        }

        private void WriteFileToDevice(string file, string contents)
        {
            var bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;
            progressBar.Value = 0;

            bgw.DoWork += (_, __) =>
            {
                bgw.ReportProgress(50);
                result = WriteStringToDevice(file, contents);
                bgw.ReportProgress(100);
            };
            bgw.ProgressChanged += (_, args) => { progressBar.Value = args.ProgressPercentage; };
            bgw.RunWorkerCompleted += (_, __) =>
            {
                if (result) DialogResult = DialogResult.OK;
                else DialogResult = DialogResult.Cancel;
                Close();
            };

            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// On OK the caller's list is cleared and refilled with the detected addresses; on Cancel
        /// it is left untouched and no message box is shown.
        /// </summary>
        public bool DetectDevices(string address, ref List<string> l)
        {
            descriptionLabel.Text = $"Detecting devices...";
            DoDetectDevices(address);
            if (ShowDialog() == DialogResult.OK)
            {
                l.Clear();
                l.AddRange(devlist.ToArray());
                return true;
            }

            return false;
        }

        private IPAddress CalculateBroadCastAddress(IPAddress currentIP)
        {
            IPAddress subnetMask = getSubnetMask(currentIP.ToString());
            string[] ipArr = currentIP.ToString().Split('.');
            string[] maskArr = subnetMask.ToString().Split('.');
            ArrayList arr = new ArrayList();

            for (int i = 0; i < 4; i++)
            {
                int result = int.Parse(ipArr[i]) | int.Parse(maskArr[i]) ^ 255;
                arr.Add(result.ToString());
            }

            return IPAddress.Parse($"{arr[0]}.{arr[1]}.{arr[2]}.{arr[3]}");
        }

        /// <summary>
        /// Looks up the mask of the local interface that owns the address. It returns null when
        /// none does, which makes CalculateBroadCastAddress throw. Inside the detection worker that
        /// exception surfaces as args.Error and cancels the dialog.
        /// </summary>
        private IPAddress getSubnetMask(string address)
        {
            NetworkInterface[] networkCards = NetworkInterface.GetAllNetworkInterfaces();
            IPAddress searchIP = IPAddress.Parse(address);
            foreach (NetworkInterface currentNIC in networkCards)
            {
                foreach (UnicastIPAddressInformation currentInfo in currentNIC.GetIPProperties().UnicastAddresses)
                {
                    if (currentInfo.Address.Equals(searchIP))
                    {
                        return currentInfo.IPv4Mask;
                    }
                }
            }

            return null;
        }


        private void DoDetectDevices(string address)
        {
            var bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;
            progressBar.Value = 0;
            devlist.Clear();
            bgw.DoWork += (_, __) =>
            {
                using UdpClient udpClient = new UdpClient();
                Byte[] sendBytes = Encoding.ASCII.GetBytes("001234FFFFFF");
                // Receive overwrites this with each replier's endpoint, so after a reply it holds
                // that device's address.
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 5001);
                IPEndPoint broadcast = new IPEndPoint(CalculateBroadCastAddress(IPAddress.Parse(address)), 5001);

                udpClient.EnableBroadcast = true;
                // With a one-second timeout, Receive throws once replies stop and the catch ends
                // the loop, so the scan ends about a second after the last reply or after
                // MAX_DEVICES replies.
                udpClient.Client.ReceiveTimeout = 1000;
                udpClient.Send(sendBytes, sendBytes.Length, broadcast);
                for (int i = 0; i < MAX_DEVICES; i++)
                {
                    try
                    {
                        Byte[] bytes = udpClient.Receive(ref endPoint);
                        if (Encoding.ASCII.GetString(bytes) == "") break;
                        // A device that answers more than once is still listed only once.
                        if (devlist.IndexOf(endPoint.Address.ToString()) == -1) devlist.Add(endPoint.Address.ToString());
                        // With MAX_DEVICES at 100 the bar climbs one percent per reply and stays
                        // within 0..99 while i is below MAX_DEVICES.
                        bgw.ReportProgress(i * 100 / MAX_DEVICES);
                    }
                    catch
                    {
                        break;
                    }
                }
                udpClient.Close();
                // Zero replies count as failure, so DetectDevices returns false.
                result = devlist.Count > 0;
                bgw.ReportProgress(100);
            };
            bgw.ProgressChanged += (_, args) => { progressBar.Value = args.ProgressPercentage; };
            bgw.RunWorkerCompleted += (_, args) =>
            {
                if (result && args.Error == null) DialogResult = DialogResult.OK;
                else DialogResult = DialogResult.Cancel;
                Close();
            };

            bgw.RunWorkerAsync();
        }
    }
}
