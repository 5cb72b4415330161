using FCU_Updater.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using FCU_Updater.Helpers;
using System.IO;
using System.Collections.Specialized;

namespace FCU_Updater.Widgets
{
	public partial class OpenProject : Form
	{
		private string[] listOfRecentProjects { get; set; }

		public string ProjectLocation { get; set; }
		public string ProjectName { get; set; }
		public Protocol SelectedProtocol { get; set; }
		public string ComPort { get; set; }
		public UInt32 Baudrate { get; set; }
		public string ParityBits { get; set; }
		public Int32 SoftwareBacnetId { get; set; }
		public string BacnetFileTransferSpeed { get; set; }
		//IP Protocol
		public string IPAddress { get; set; }
		public string PortNumber { get; set; }
		public string IPAdapter { get; set; }
		public Int32 Timeout { get; set; } // Miliseconds
		public bool AutomaticBackups { get; set; }

		public List<FcuDevice> ListOfDevices { get; set; }
		public List<Backup> BackupList { get; set; }


		#region Main

		public OpenProject()
		{
			InitializeComponent();
			this.StartPosition = FormStartPosition.CenterScreen;
			AddRecentProjectsFromSettingsToComboBox();
		}

		/// <summary>
		/// Builds no controls and only loads data. Exceptions from reading the backup list reach
		/// the caller, because this path is not wrapped in the try of ParseChosenConfigurationFile.
		/// </summary>
		public OpenProject(string configurationFile, bool onlyBackupList)
		{
			if (onlyBackupList)
			{
				// Must be set before GetListOfAvailableBackups, which builds every backup path
				// under ProjectLocation.
				ProjectLocation = CurrentProject.GetInstance().ProjectFolder;
				BackupList = GetListOfAvailableBackups(configurationFile);
			}
			else
			{
				// A non-null path makes ParseChosenConfigurationFile skip pickChosenProject, so
				// the controls are not read.
				ParseChosenConfigurationFile(configurationFile);
			}
		}
		#endregion //Constructors

		#region View Methods

		/// <summary>
		/// Adding to option: recent Projects.
		/// </summary>
		private void AddRecentProjectsFromSettingsToComboBox()
		{
			StringCollection recentProjects = Properties.Settings.Default.RecentProjects;
			listOfRecentProjects = new string[recentProjects.Count];
			recentProjects.CopyTo(listOfRecentProjects, 0);
			// Settings keep the newest project last (OK_Click re-adds it at the end), so reversing
			// puts it first. The combo items stay index-aligned with this array, which
			// cb_RecentProjects_SelectedIndexChanged relies on.
			Array.Reverse(listOfRecentProjects);

            //Getting the names of directories
            /* The following code has been added to make sure that all projects are visible
             * in the dropdown list */
            List<string> directoryNames = new List<string>();
            foreach(string item in listOfRecentProjects)
            {
                // Stored entries are project folders, so "C:\Projects\Hall" shows as "Hall".
                directoryNames.Add(System.IO.Path.GetFileName(item));
            }

            cb_RecentProjects.Items.Clear();
			cb_RecentProjects.Items.AddRange(directoryNames.ToArray());

			if (cb_RecentProjects.Items.Count == 0)
			{
				// Placeholder that OK_Click and cb_RecentProjects_SelectedIndexChanged check for
				// by its exact text.
				cb_RecentProjects.Items.Add("None");
			}
			// This fires SelectedIndexChanged, which fills lbl_RecentProjectName with the parent
			// folder that pickChosenProject needs to rebuild the path.
			cb_RecentProjects.SelectedIndex = 0;
		}

        /// <summary>
        /// When OK button is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, EventArgs e)
		{
			if ((rb_Recent.Checked && string.IsNullOrEmpty(cb_RecentProjects.Text)) || (rb_Recent.Checked && cb_RecentProjects.Text.Equals("None")))
			{
				MessageBox.Show("Please choose project from the list.", "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (rb_Open.Checked && string.IsNullOrEmpty(tb_ProjectName.Text))
			{
				MessageBox.Show("Please choose proper project.", "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The path is picked once here and passed on, so a missing project is reported only
			// once.
			string configFilePath = pickChosenProject();
			if (configFilePath == null) return;
						
			if (!ParseChosenConfigurationFile(configFilePath))
			{
				MessageBox.Show("Could not load project and backups! Please ensure that no files were deleted.", "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			//Add to recent project in settings
			// The project is moved to the end so it shows first after the reverse in
			// AddRecentProjectsFromSettingsToComboBox. Duplicates are never stored.
			if (Properties.Settings.Default.RecentProjects.Contains(ProjectLocation) == false)
			{
                //Ako ne postoji u listi, dodajemo ga
				Properties.Settings.Default.RecentProjects.Add(ProjectLocation);
            }
			else
			{
                //Ako postoji, brišemo ga iz postojećeg mjesta
                //I dodajemo ponovo
                Properties.Settings.Default.RecentProjects.Remove(ProjectLocation);
				Properties.Settings.Default.RecentProjects.Add(ProjectLocation);
            }

			Properties.Settings.Default.Save();
				
            // Setting DialogResult closes the modal dialog. The caller reads the public properties
            // afterwards.
            DialogResult = DialogResult.OK;
		}

        /// <summary>
        /// This method opens configuration file, which is in given path. Creating connected devices, settings, and list of backups.
        /// </summary>
        /// <returns>Succesfullness of parsing and loading.</returns>
        private bool ParseChosenConfigurationFile(string configurationFilePath = null)
		{

            string filePath;
            //Condition if you want to open chosen project to be configured - then this part is invoked.
			if (configurationFilePath == null)
			{
                filePath = pickChosenProject();
			}
			else
			{
				filePath = configurationFilePath;
			}

			// pickChosenProject has already told the user why, so no further message is shown.
			if(filePath == null) return false;

			//Open chosen file.
			try
			{
				// If this fails partway, properties set by earlier steps keep their new values.
				// The return value is false in that case.
				XDocument document = XDocument.Load(filePath);

                //Lading configuration
                LoadConfigurations(document);

                //Load paths
                LoadPathToProject(filePath);

                //Loading device lists
                LoadDeviceList(document);                

				// Must run after LoadPathToProject, because backup paths are combined with
				// ProjectLocation.
				this.BackupList = GetListOfAvailableBackups(filePath);

			}
			catch (Exception ex)
			{
				Classes.MessageLogger.LogMessageFromApplication("Parse chosen configuration file: " + Environment.NewLine + ex.ToString());
				return false;
			}

			return true;
		}


        /// <summary>
        /// This method gets all available backups, that were made for all devices, and returns them as list.
        /// </summary>
        /// <param name="projectConfigurationPath">Configuration path of project.</param>
        /// <returns>List of backups for all devices.</returns>
        private List<Backup> GetListOfAvailableBackups(string projectConfigurationPath)
		{
			List<Backup> fullList = new List<Backup>();

			// Throws if the file is missing or lacks project or backups. Each backup element's
			// text names a folder under the project.
			XDocument xDocument = XDocument.Load(projectConfigurationPath);

			List<string> backupGuids = new List<string>();
            //Getting all backups from config.ELDALIO
			foreach (var backup in xDocument.Element("project").Element("backups").Descendants("backup"))
			{
				backupGuids.Add(backup.Value);
			}
            //Loading backups from GUIDs
			foreach (var backupGuid in backupGuids)
			{
				// For example, "C:\Projects\Hall\<guid>\<guid>.ELDALIO". A backup whose file is
				// missing is skipped silently.
				string guidPath = Path.Combine(ProjectLocation, backupGuid, backupGuid + ".ELDALIO");
                //If file exist, load it.
				if (File.Exists(guidPath))
				{
					// The root of a backup file must be "devices". Device elements at any depth
					// below it are read.
					foreach (XElement device in XDocument.Load(guidPath).Elements("devices").Descendants("device"))
					{
						Backup oneBackupFile = new Backup();
						// Throws on text that is not numeric or is above 65535.
						UInt16 macAddress = Convert.ToUInt16(device.Element("macAddress").Value);

						// All backups of one MAC address go into a single Backup entry, across
						// every GUID.
						int indexOfIteratingBackup = fullList.FindIndex(o => o.MacAddress == macAddress);
						// For example, MAC 12 gives "<guid>\12.sab". A device listed without its
						// .sab file gets no entry.
						string backupPath = Path.Combine(ProjectLocation, backupGuid, macAddress.ToString() + ".sab");

						if (File.Exists(backupPath))
						{
                            //Checking if path exist - if there is a backup file with the same GUID
							if (indexOfIteratingBackup >= 0)
							{
								// Dictionary.Add throws if the same GUID is added twice for this
								// MAC, for example when a GUID is listed twice in the config.
								fullList[indexOfIteratingBackup].Backups.Add(backupGuid,
									new KeyValuePair<string, Version>(backupPath,
									new Version(device.Element("firmwareVersion").Value)));
							}
							else
							{
								oneBackupFile.MacAddress = macAddress;
								oneBackupFile.Backups.Add(backupGuid,
									new KeyValuePair<string, Version>(backupPath,
									new Version(device.Element("firmwareVersion").Value)));
								fullList.Add(oneBackupFile);
							}
						}
					}
				}
			}
			return fullList;
		}

        /// <summary>
        /// Check if chosen project exists, and if it does - this method returns true. If it doesnt - it will notify the user and give
        /// an option to REMOVE the chosen project from recent projects.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool CheckIfChosenRecentProjectExists(string filePath)
		{
			if (rb_Recent.Checked && !File.Exists(filePath))
			{
				if (filePath.Equals("None"))
				{
					MessageBox.Show("Please choose a project.", "Error",
										MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				//Removing non-excisting project from recent projects
				if (MessageBox.Show("Chosen project does not exist anymore. Do you want to remove it from the recent projects list?", "File not found",
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes )
				{
					// Settings store the project folder, so the folder holding config.ELDALIO is
					// removed.
					Properties.Settings.Default.RecentProjects.Remove(Directory.GetParent(filePath).ToString());
					Properties.Settings.Default.Save();
					// Rebuilds the combo and resets the selection to the first item.
					AddRecentProjectsFromSettingsToComboBox();
				}
				return false;
			}
			else if (rb_Open.Checked && !File.Exists(filePath))
			{
				MessageBox.Show("Could not open chosen file.", "Error",
									MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

        /// <summary>
        /// When cancel button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

        /// <summary>
        /// This method opens a dialog to search for Project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Browse_Click(object sender, EventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			// Only a file named exactly config.ELDALIO can be picked.
			fileDialog.Filter = "Configuration Files (config.ELDALIO)|config.ELDALIO";

			if(fileDialog.ShowDialog() == DialogResult.OK)
			{
				tb_ProjectName.Text = fileDialog.FileName;
			}
		}

        /// <summary>
        /// Settings when CHECK on Recent Projects is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rb_Recent_CheckedChanged(object sender, EventArgs e)
		{
			if(rb_Recent.Checked == true)
			{
				btn_Browse.Enabled = false;
				tb_ProjectName.Enabled = false;
				cb_RecentProjects.Enabled = true;
                lbl_RecentProjectName.Visible = false;

				// rb_Recent and rb_Open sit in different layout panels, so WinForms does not group
				// them. Unchecking the other button by hand keeps them exclusive.
				rb_Open.Checked = false;
			}
			else
			{
				btn_Browse.Enabled = true;
				tb_ProjectName.Enabled = true;
				cb_RecentProjects.Enabled = false;
                lbl_RecentProjectName.Visible = true;

				rb_Recent.Checked = false;
			}
		}


        /// <summary>
        /// Triggered when user selects new project in dropdown. Sets label below dropdown to project's folder name.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cb_RecentProjects_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!cb_RecentProjects.Text.Equals("None"))
            {
                // The index is valid only while combo items and listOfRecentProjects share the
                // same order.
                lbl_RecentProjectName.Text = Directory.GetParent(listOfRecentProjects[cb_RecentProjects.SelectedIndex]).ToString();

            }
        }

        /// <summary>
        /// Settings when CHECK on Open Project is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rb_Open_CheckedChanged(object sender, EventArgs e)
		{
			if(rb_Open.Checked == true)
			{
				btn_Browse.Enabled = true;
				tb_ProjectName.Enabled = true;
				cb_RecentProjects.Enabled = false;
                lbl_RecentProjectName.Visible = false;

				rb_Recent.Checked = false;
			}
			else
			{
				btn_Browse.Enabled = false;
				tb_ProjectName.Enabled = false;
				cb_RecentProjects.Enabled = true;
                lbl_RecentProjectName.Visible = true;

				rb_Open.Checked = false;
			}
		}

        #endregion


        #region Utility Methods

        /// <summary>
        /// A device's MAC address, with a map from backup GUID to the .sab path and the firmware
        /// version recorded in that backup.
        /// </summary>
        public class Backup
        {
            public UInt16 MacAddress { get; set; }
            public Dictionary<string, KeyValuePair<string, Version>> Backups { get; set; } = new Dictionary<string, KeyValuePair<string, Version>>();
        }

        /// <summary>
        /// This method checks if the chosen project is existing or not.
        /// </summary>
        /// <returns>Returns null if chosen project can not be found or does not exist</returns>
        private string pickChosenProject()
        {
            // Recent projects are rebuilt from parent folder, folder name and file name, for
            // example "C:\Projects" + "Hall" + "config.ELDALIO".
            string filePath = rb_Recent.Checked ? Path.Combine(lbl_RecentProjectName.Text, cb_RecentProjects.Text, "config.ELDALIO") : tb_ProjectName.Text;

            if (!CheckIfChosenRecentProjectExists(filePath))
            {
                MessageLogger.LogMessageFromApplication("Chosen project does not exist.");
                return null;
            }
            return filePath;
        }

        /// <summary>
        /// Load project configurations.
        /// </summary>
        /// <param name="config"></param>
        private void LoadConfigurations(XDocument config)
        {
            // Settings without a fallback throw if their element is missing.
            // ParseChosenConfigurationFile catches this.
            SetComPort(config);
            SetBaudRate(config);
            SetParityBits(config);
            SetSoftwareBacnetID(config);
            SetProtocol(config);
            SetFileTransferSpeed(config);
            SetIPConfigurations(config);
            SetIPAdapter(config);
            SetAutomaticBackups(config);
            SetTimeout(config);
        }

        /// <summary>
        /// Set COM port
        /// </summary>
        /// <param name="config"></param>
        private void SetComPort(XDocument config)
        {
            ComPort = config.Element("project").Element("comPort").Value;
        }

        /// <summary>
        /// Set Baud rate
        /// </summary>
        /// <param name="config"></param>
        private void SetBaudRate(XDocument config)
        {
            // Throws on text that is not numeric or falls outside the UInt32 range.
            Baudrate = Convert.ToUInt32(config.Element("project").Element("baudrate").Value);
        }

        /// <summary>
        /// Set parity bits
        /// </summary>
        /// <param name="config"></param>
        private void SetParityBits(XDocument config)
        {
            ParityBits = config.Element("project").Element("parityBits").Value;
        }

        /// <summary>
        /// Set Bacnet ID
        /// </summary>
        /// <param name="config"></param>
        private void SetSoftwareBacnetID(XDocument config)
        {
            // Throws on text that is not numeric or falls outside the Int32 range.
            SoftwareBacnetId = Convert.ToInt32(config.Element("project").Element("softwareBacnetId").Value);
        }

        /// <summary>
        /// Set the selected protocol
        /// </summary>
        /// <param name="config"></param>
        private void SetProtocol(XDocument config)
        {
            // Identify if protocol is BACnet, Modbus, or Gateway
            if (config.Element("project").Element("protocol").Value.Contains("Gateway"))
                SelectedProtocol = config.Element("project").Element("protocol").Value.Contains("BACnet") ? Protocol.BACnetIP_Gateway : Protocol.ModbusTCP_Gateway;
            else
                SelectedProtocol = config.Element("project").Element("protocol").Value.Contains("BACnet") ? Protocol.BACnetMSTP : Protocol.ModbusRTU;
        }

        /// <summary>
        /// Set BACnet file transfer speed
        /// </summary>
        /// <param name="config"></param>
        private void SetFileTransferSpeed(XDocument config)
        {
            XElement fileTransferSpeedElement = config.Element("project").Element("bacnetFileTransferSpeed");

            // Older configs lack this element and get "Slow".
            BacnetFileTransferSpeed = fileTransferSpeedElement != null ? fileTransferSpeedElement.Value : "Slow";
        }

        /// <summary>
        /// Set the IP address and port numbers.
        /// </summary>
        /// <param name="config"></param>
        private void SetIPConfigurations(XDocument config)
        {
            IPAddress = config.Element("project").Element("IPAddress") != null ? 
                config.Element("project").Element("IPAddress").Value : "192.168.1.123";

            PortNumber = config.Element("project").Element("portNumber") != null ?
                config.Element("project").Element("portNumber").Value : "0";
        }

        private void SetIPAdapter(XDocument config)
        {
            XElement adapterElement = config.Element("project").Element("IPAdapter");
            IPAdapter = adapterElement != null ? adapterElement.Value : "NONE";
        }

        /// <summary>
        /// Is automatic backups enabled or disabled?
        /// </summary>
        /// <param name="config"></param>
        private void SetAutomaticBackups(XDocument config)
        {
            XElement automaticElement = config.Element("project").Element("automaticBackups");
            // Accepts "true" or "false" in any case and throws on anything else. It is on when the
            // element is absent.
            AutomaticBackups = automaticElement != null ? Convert.ToBoolean(automaticElement.Value) : true;
        }

        /// <summary>
        /// Set the timeout for messages in miliseconds
        /// </summary>
        /// <param name="config"></param>
        private void SetTimeout(XDocument config)
        {
            XElement timeoutElement = config.Element("project").Element("timeout");
            // 8000 ms is 8 seconds, used when the element is absent.
            Timeout = timeoutElement != null ? Convert.ToInt32(timeoutElement.Value) : 8000;
        }
        
        private void LoadPathToProject(string projectPath)
        {
            // "C:\Projects\Hall\config.ELDALIO" gives ProjectName "Hall" and ProjectLocation
            // "C:\Projects\Hall".
            ProjectName = Path.GetFileName(Path.GetDirectoryName(projectPath));
            ProjectLocation = Path.GetDirectoryName(projectPath);
        }

        private void LoadDeviceList(XDocument config)
        {
            ListOfDevices = new List<FcuDevice>();

            // Throws if devices is missing. An empty devices element gives an empty list.
            foreach (XElement device in config.Element("project").Element("devices").Descendants("device"))
            {
                //Just in case something goes wrong with reading the device's MAC address
                if (string.IsNullOrEmpty(device.Element("macAddress").Value))
                    continue;

                //Backwards compatible for newer versions
                UInt16 SourceNetworkNumber = 0;
                // Configs without this element get network number 0.
                XElement snnTag = device.Element("sourceNetworkNumber");
                if (snnTag != null)
                {
                    SourceNetworkNumber = Convert.ToUInt16(snnTag.Value);
                }

                // Missing name, firmwareVersion or bacnetId elements throw. The Version text must
                // have two to four numeric parts.
                FcuDevice fcu = new FcuDevice()
                {
                    Name = device.Element("name").Value,
                    FirmwareVersion = new Version(device.Element("firmwareVersion").Value),
                    MacAddress = UInt16.Parse(device.Element("macAddress").Value),
                    DeviceBacnetId = Convert.ToUInt32(device.Element("bacnetId").Value),
                    ApplicationStatus = SedonaVirtualMachineStatusHelper.SvmStatus.EMPTY_STRING,
                    SourceNetworkNumber = SourceNetworkNumber
                };

                ListOfDevices.Add(fcu);
            }
        }

        #endregion //Utility Methods

    }
}
