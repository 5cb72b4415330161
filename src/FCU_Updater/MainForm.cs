/*
 * Main window: it opens a project, connects to its devices over Modbus RTU or TCP, lists them, and
 * runs device commands, discovery scans, uploads and backups. Project and device commands run on
 * the UI thread through RunJob, which logs and shows any exception. Discovery and uploads run on
 * BackgroundWorkers that report progress to the bar. All device traffic goes through the one
 * fcuManager that LoadProject sets, so each command first checks IsConnected. ShowDevices rebuilds
 * the list view from the devices list and keeps each FcuDevice in its item's Tag, so the selection
 * maps back to devices.
 */
using EVMEMEX.Modbus;
using FCU_Updater.Classes;
using FCU_Updater.Classes.FcuManager;
using FCU_Updater.Classes.ModbusTransport;
using FCU_Updater.Helpers;
using FCU_Updater.Widgets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace FCU_Updater
{
    public partial class MainForm : Form
    {
        public enum DevType { FCU, FCU18, LP, CP, TP }

        /// <summary>
        /// Shared by every read and upload. It supplies the latest firmware and application file
        /// paths, and an upload fails in ReadFile when it gives no path.
        /// </summary>
        readonly FirmwareChecker firmwareChecker = new FirmwareChecker();
        OpenProject project;
        IFcuManager fcuManager;
        List<FcuDevice> devices = new List<FcuDevice>();
        /// <summary>
        /// Set by a second Discover click and passed by ref into the running scan, so the scan can
        /// see the click.
        /// </summary>
        bool cancelDiscover;

        // Chosen in the window when Start is pressed, for the upload options that need them.
        internal string chosenBackup;
        internal string customApplication;
        internal bool customApplicationWithFirmware;

        public MainForm()
        {
            InitializeComponent();
            // The panels' firmware (UploadFirmwareToLP, CP and TP) needs a link this program doesn't have.
            cb_UploadOptions.DataSource = new[] { UploadOption.UploadFirmware, UploadOption.UploadFirmwareAndDefaultApplication,
                UploadOption.UploadCustomApplicationAndFirmwareOptionally, UploadOption.RestoreBackupToDevices,
                UploadOption.BackupApplicationsFromDevices, UploadOption.UploadFirmwareWithoutApplicationToGetFcuOutOfBootloader };

            // The result reaches FirmwareChecker_Completed, which replaces the status text set in
            // the designer.
            firmwareChecker.PerformFirmwareCheck(FirmwareChecker_Completed);
        }

        private void FirmwareChecker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is read only when there is no error, since RunWorkerCompletedEventArgs.Result
            // throws after a failed worker.
            lbl_Status.Text = "Firmware check: " + (e.Error != null ? e.Error.Message : e.Result.ToString());
        }

        #region Project

        private void btn_OpenProject_Click(object sender, EventArgs e)
        {
            using (OpenProject dialog = new OpenProject())
            {
                // RunJob calls LoadProject synchronously, so the dialog is still undisposed while
                // its project is loaded.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    RunJob("Open project", () => LoadProject(dialog));
            }
        }

        /// <summary>
        /// Shows the project's devices, connects over its link and reads each device.
        /// </summary>
        internal void LoadProject(OpenProject openedProject)
        {
            // The old link is dropped and fcuManager cleared first, so if connecting to the new
            // project throws, no command can run on the previous project's link.
            fcuManager?.Disconnect();
            fcuManager = null;
            project = openedProject;
            CurrentProject.GetInstance().ProjectFolder = project.ProjectLocation;
            devices = project.ListOfDevices;
            Text = "FCU Updater - " + project.ProjectName;
            // The devices are shown from the project file before connecting, so the list is filled
            // even when the connection fails.
            ShowDevices();
            ShowBackups();

            IFcuManager manager = new FcuModbusManager(new Modbus(CreateTransport(project)));
            manager.Connect();
            // Assigned only after Connect succeeds, so IsConnected stays false for a project whose
            // link failed.
            fcuManager = manager;
            ReadDevices(devices);
            ShowDevices();
            lbl_Status.Text = "Connected: " + project.SelectedProtocol;
        }

        internal static IModbusTransport CreateTransport(OpenProject project)
        {
            switch (project.SelectedProtocol)
            {
                case Protocol.ModbusRTU:
                    // ParityBits is parsed by name, ignoring case, into System.IO.Ports.Parity; an
                    // unknown name throws ArgumentException, which RunJob then shows.
                    return new ModbusRtuTransport(project.ComPort, (int)project.Baudrate, (Parity)Enum.Parse(typeof(Parity), project.ParityBits, true), project.Timeout);
                case Protocol.ModbusTCP_Gateway:
                    // PortNumber is parsed here, and a non-numeric value throws FormatException.
                    return new ModbusTcpTransport(project.IPAddress, int.Parse(project.PortNumber), project.Timeout);
                default:
                    throw new NotSupportedException("This program has no link for the protocol " + project.SelectedProtocol + ".");
            }
        }

        private string ConfigurationFile => Path.Combine(project.ProjectLocation, "config.ELDALIO");

        #endregion

        #region Devices

        private void ReadDevices(IEnumerable<FcuDevice> devicesToRead)
        {
            foreach (FcuDevice device in devicesToRead)
                fcuManager.UpdateDeviceInformation(device, firmwareChecker);
        }

        private void ShowDevices()
        {
            lv_Devices.Items.Clear();
            foreach (FcuDevice device in devices)
            {
                // The Tag holds the device for SelectedDevices, and the application status column
                // stays blank for the EMPTY_STRING value.
                lv_Devices.Items.Add(new ListViewItem(new[] { device.Name, device.MacAddress.ToString(), device.DeviceType.ToString(),
                    device.FirmwareVersion.ToString(), device.FirmwareStatus,
                    device.ApplicationStatus == SedonaVirtualMachineStatusHelper.SvmStatus.EMPTY_STRING ? "" : device.ApplicationStatus.ToString(),
                    device.DeviceBacnetId.ToString() }) { Tag = device });
            }
        }

        private List<FcuDevice> SelectedDevices()
        {
            return lv_Devices.SelectedItems.Cast<ListViewItem>().Select(item => (FcuDevice)item.Tag).ToList();
        }

        private bool IsConnected()
        {
            if (fcuManager == null)
                MessageBox.Show("Please open a project first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return fcuManager != null;
        }

        /// <summary>
        /// Runs an action on each selected device, then reads them again.
        /// </summary>
        private void RunOnSelected(string title, Action<FcuDevice> action)
        {
            if (!IsConnected())
                return;
            List<FcuDevice> selected = SelectedDevices();
            // Both jobs run synchronously on the UI thread. If the action throws on one device,
            // the remaining selected devices are skipped, but the re-read below still runs.
            RunJob(title, () => selected.ForEach(action));
            RunJob("Read devices", () => ReadDevices(selected));
            ShowDevices();
        }

        internal void SendSpecialCommand(SpecialCommands command)
        {
            RunOnSelected("NV action", device => fcuManager.SendSpecialCommand(device, command));
        }

        private void btn_NVActions_Click(object sender, EventArgs e)
        {
            using (NVActionsForm dialog = new NVActionsForm())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SendSpecialCommand(dialog.SelectedCommand.Value);
            }
        }

        private void btn_SetDefault_Click(object sender, EventArgs e)
        {
            RunOnSelected("Set default", device => fcuManager.SetDefault(device));
        }

        private void btn_Reset_Click(object sender, EventArgs e)
        {
            RunOnSelected("Reset", device => fcuManager.ResetDevice(device));
        }

        private void btn_Bootloader_Click(object sender, EventArgs e)
        {
            RunOnSelected("Bootloader", device => fcuManager.SendToBootloader(device));
        }

        #endregion

        #region Discover

        /// <summary>
        /// Starts a scan of the chosen addresses, or cancels the one running.
        /// </summary>
        private void btn_Discover_Click(object sender, EventArgs e)
        {
            // While a scan runs, the button only raises the cancel flag; its text is restored when
            // the worker completes.
            if (bw_Discover.IsBusy)
            {
                cancelDiscover = true;
                return;
            }
            if (!IsConnected())
                return;

            cancelDiscover = false;
            btn_Discover.Text = "Stop";
            // The range is passed as a two-element array: start first, stop second.
            bw_Discover.RunWorkerAsync(new[] { (int)nud_StartAddress.Value, (int)nud_StopAddress.Value });
        }

        private void bw_Discover_DoWork(object sender, DoWorkEventArgs e)
        {
            int[] range = (int[])e.Argument;
            List<FcuDevice> found = fcuManager.Discover(range[0], range[1], project.Timeout, ref cancelDiscover,
                (count, percentage) => bw_Discover.ReportProgress(percentage, count));
            // Found devices are read on the worker thread, so they arrive with full information
            // when the scan ends.
            ReadDevices(found);
            e.Result = found;
        }

        private void bw_Discover_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            lbl_Status.Text = string.Format("Discovering: {0} found, {1}%", e.UserState, e.ProgressPercentage);
        }

        private void bw_Discover_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btn_Discover.Text = "Discover";
            if (ShowError("Discover", e.Error))
                return;

            List<FcuDevice> found = (List<FcuDevice>)e.Result;
            // A device found again replaces the one listed at its address.
            devices.RemoveAll(device => found.Any(foundDevice => foundDevice.MacAddress == device.MacAddress));
            // For example, with addresses 3 and 5 listed and a scan finding 5 and 7, the old 5 is
            // removed and the list becomes 3, 5, 7.
            devices.AddRange(found);
            ShowDevices();
            lbl_Status.Text = found.Count + " devices found";
        }

        #endregion

        #region Upload options

        private void btn_Start_Click(object sender, EventArgs e)
        {
            // A click while an upload runs is ignored without a message.
            if (bw_Upload.IsBusy || !IsConnected())
                return;

            UploadOption option = (UploadOption)cb_UploadOptions.SelectedItem;
            if (option == UploadOption.UploadCustomApplicationAndFirmwareOptionally)
            {
                using (OpenFileDialog fileDialog = new OpenFileDialog { Filter = "Sedona application (*.sab)|*.sab" })
                {
                    // Cancelling the file dialog cancels the whole start.
                    if (fileDialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    customApplication = fileDialog.FileName;
                }
            }
            customApplicationWithFirmware = chb_WithFirmware.Checked;
            // Null when no backups exist, in which case RestoreBackupToDevices throws for every
            // device.
            chosenBackup = (string)cb_Backups.SelectedItem;

            lbl_Status.Text = option + "...";
            // The selection is taken here on the UI thread, because the worker must not touch the
            // list view.
            bw_Upload.RunWorkerAsync(new UploadDownloadProperties
            {
                ListOfDevices = SelectedDevices(),
                Option = option,
                PerformBackups = project.AutomaticBackups,
                FirmwareChecker = firmwareChecker
            });
        }

        private void bw_Upload_DoWork(object sender, DoWorkEventArgs e)
        {
            // ReportProgress is the progress callback, so reports from fcuManager reach the UI
            // thread through ProgressChanged.
            RunUploadOption((UploadDownloadProperties)e.Argument, bw_Upload.ReportProgress);
        }

        private void bw_Upload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Clamped to 0–100, because ProgressBar.Value throws outside its range.
            progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
        }

        private void bw_Upload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Refreshed even after an error, since the devices handled before the failure were
            // already re-read.
            ShowDevices();
            ShowBackups();
            if (!ShowError("Upload", e.Error))
                lbl_Status.Text = "Done";
        }

        /// <summary>
        /// Does the chosen upload option on each device, then reads the devices again.
        /// </summary>
        internal void RunUploadOption(UploadDownloadProperties properties, Action<int> reportProgress)
        {
            List<FcuDevice> devicesToUpload = properties.ListOfDevices;
            // Backup only: it returns right after the backup, with no upload and no re-read.
            if (properties.Option == UploadOption.BackupApplicationsFromDevices)
            {
                BackupApplications(devicesToUpload, reportProgress);
                return;
            }
            if (properties.Option == UploadOption.UploadFirmwareWithoutApplicationToGetFcuOutOfBootloader)
                devicesToUpload = devicesToUpload.Where(device => device.IsBootloader).ToList();
            else if (properties.PerformBackups)
                BackupApplications(devicesToUpload, reportProgress);

            foreach (FcuDevice device in devicesToUpload)
            {
                UploadToDevice(device, properties.Option, properties.FirmwareChecker, reportProgress);
                // Each device is re-read right after its upload; an exception ends the loop and
                // leaves the later devices untouched.
                fcuManager.UpdateDeviceInformation(device, properties.FirmwareChecker);
            }
        }

        private void UploadToDevice(FcuDevice device, UploadOption option, FirmwareChecker checker, Action<int> reportProgress)
        {
            switch (option)
            {
                case UploadOption.UploadFirmware:
                    UploadLatestFirmware(device, checker, false, reportProgress);
                    break;
                case UploadOption.UploadFirmwareAndDefaultApplication:
                    UploadLatestFirmware(device, checker, true, reportProgress);
                    // Only FCU18 gets a separate default application; other types get only the
                    // firmware file picked with withApplication true.
                    if (device.DeviceType == DeviceType.FCU18)
                        fcuManager.UploadApplication(device, ReadFile(checker.FCU18GetLatestApplicationFile()), reportProgress);
                    break;
                case UploadOption.UploadCustomApplicationAndFirmwareOptionally:
                    if (customApplicationWithFirmware)
                        UploadLatestFirmware(device, checker, false, reportProgress);
                    fcuManager.UploadApplication(device, ReadFile(customApplication), reportProgress);
                    break;
                case UploadOption.RestoreBackupToDevices:
                    // The device's backups are found by MAC address. The chosen backup guid must
                    // have an entry for this device, and that entry's Key is the file that is
                    // read.
                    OpenProject.Backup backup = project.BackupList.Find(deviceBackups => deviceBackups.MacAddress == device.MacAddress);
                    if (backup == null || chosenBackup == null || !backup.Backups.ContainsKey(chosenBackup))
                        throw new InvalidOperationException(string.Format("The chosen backup holds no application of device {0}.", device.MacAddress));
                    fcuManager.UploadApplication(device, ReadFile(backup.Backups[chosenBackup].Key), reportProgress);
                    break;
                case UploadOption.UploadFirmwareWithoutApplicationToGetFcuOutOfBootloader:
                    fcuManager.UploadFirmware(device, ReadFile(checker.FCUGetLatestFirmwareFile(false)), reportProgress);
                    break;
            }
        }

        private void UploadLatestFirmware(FcuDevice device, FirmwareChecker checker, bool withApplication, Action<int> reportProgress)
        {
            string file = device.DeviceType == DeviceType.FCU18 ? checker.FCU18GetLatestFirmwareFile() : checker.FCUGetLatestFirmwareFile(withApplication);
            fcuManager.UploadFirmware(device, ReadFile(file), reportProgress);
        }

        private static byte[] ReadFile(string path)
        {
            // A null or empty path becomes a FileNotFoundException with a readable message instead
            // of an exception from ReadAllBytes.
            if (string.IsNullOrEmpty(path))
                throw new FileNotFoundException("No such file in the local firmware catalogue; let the firmware check finish first.");
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Downloads each device's application into a new backup of the project, in the layout
        /// OpenProject reads: &lt;project&gt;/&lt;guid&gt;/&lt;mac&gt;.sab and &lt;guid&gt;/&lt;guid&gt;.ELDALIO, with the guid
        /// added to config.ELDALIO's backups. A device in the bootloader has no application.
        /// </summary>
        private void BackupApplications(List<FcuDevice> devicesToBackUp, Action<int> reportProgress)
        {
            // A fresh guid names both the folder and its index file, so a new backup never
            // overwrites an earlier one.
            string guid = Guid.NewGuid().ToString();
            string folder = Path.Combine(project.ProjectLocation, guid);
            Directory.CreateDirectory(folder);

            XElement backupDevices = new XElement("devices");
            foreach (FcuDevice device in devicesToBackUp.Where(device => !device.IsBootloader))
            {
                fcuManager.DownloadApplication(device, out byte[] application, reportProgress);
                File.WriteAllBytes(Path.Combine(folder, device.MacAddress + ".sab"), application);
                backupDevices.Add(new XElement("device", new XElement("macAddress", device.MacAddress), new XElement("firmwareVersion", device.FirmwareVersion)));
            }
            // The index is saved even when every device was in the bootloader, and then holds an
            // empty devices element.
            new XDocument(backupDevices).Save(Path.Combine(folder, guid + ".ELDALIO"));

            XDocument configuration = XDocument.Load(ConfigurationFile);
            // Requires config.ELDALIO to have project and backups elements; otherwise Element
            // returns null and Add throws.
            configuration.Element("project").Element("backups").Add(new XElement("backup", guid));
            configuration.Save(ConfigurationFile);
            // BackupList is reloaded from the saved file, so the new backup appears in ShowBackups
            // and can be restored.
            project.BackupList = new OpenProject(ConfigurationFile, true).BackupList;
        }

        private void ShowBackups()
        {
            cb_Backups.Items.Clear();
            // The guids are gathered over all devices and de-duplicated, since one backup appears
            // under each device it holds.
            foreach (string guid in project.BackupList.SelectMany(deviceBackups => deviceBackups.Backups.Keys).Distinct())
                cb_Backups.Items.Add(guid);
            if (cb_Backups.Items.Count > 0)
                cb_Backups.SelectedIndex = cb_Backups.Items.Count - 1;
        }

        #endregion

        /// <summary>
        /// An error in a job is shown and logged, and the window stays usable.
        /// </summary>
        private void RunJob(string title, Action job)
        {
            try
            {
                // Exceptions do not propagate, so the caller goes on to its next step after a
                // failure, as RunOnSelected does with its re-read.
                job();
            }
            catch (Exception ex)
            {
                ShowError(title, ex);
            }
        }

        private bool ShowError(string title, Exception error)
        {
            if (error == null)
                return false;
            // The log gets the full exception with its stack trace, while the message box shows
            // only its Message.
            MessageLogger.LogMessageFromApplication(title + ": " + Environment.NewLine + error);
            lbl_Status.Text = title + " failed";
            MessageBox.Show(error.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // True tells the caller an error was shown, so it skips its success path.
            return true;
        }
    }
}
