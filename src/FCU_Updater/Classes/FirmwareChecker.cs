/*
 * Keeps local copies of the firmware catalogues for five device families (FCU, FCU18, LP, CP and
 * TP) in step with catalogue XML files on a server, and answers questions about the newest locally
 * stored firmware. A single BackgroundWorker runs FirmwareChecker_DoWork. For each family it
 * compares the versions in the online catalogue with the local one, downloads the files of missing
 * versions plus any manifests, and appends entries to the local catalogue that point at the
 * downloaded files. Because the local catalogue uses the same element names as the online one, the
 * same ParseXml reads both. The public getters re-parse a local catalogue into the same per-family
 * dictionaries the check uses; if that catalogue is missing they start the worker and return an
 * empty value.
 */
using FCU_Updater.Helpers;
using FCU_Updater.Classes.Storage;
using FCU_Updater.Models;
using System;
using System.ComponentModel;
using System.Net;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Linq;

namespace FCU_Updater.Classes
{
    /// <summary>
    /// Holds one set of paths and dictionaries per device family and routes every family through
    /// the shared CheckIfThereIsNewFirmware, CheckFirmwares, ParseXml and GetLatestFile helpers, so
    /// a new family needs a path set, a dictionary pair and a wrapper for each helper.
    /// </summary>
    public class FirmwareChecker
    {
        /// <summary>
        /// Values placed in DoWorkEventArgs.Result by FirmwareChecker_DoWork. NoNecessaryFiles
        /// means the tool files could not be fetched or the online check hit a WebException on a
        /// full run. NoFirmwareFiles and NoInternetButNecessaryFilesExist report a failed download,
        /// depending on whether that family's local catalogue exists. The last three report a
        /// finished check-only or full run.
        /// </summary>
        public enum FirmwareCheckerWorkFinishedMessages { NoNecessaryFiles, NoFirmwareFiles, NoInternetButNecessaryFilesExist, NoNewFirmwares, NewFirmwaresAvailableToDownload, OperationCompleted };
        /// <summary>
        /// Server root for normal runs; CheckNecessaryFiles always downloads the tool files from
        /// here, even in validation mode.
        /// </summary>
        const string officialServerPath = "http://support.example/FCU_Updater";
        /// <summary>
        /// Server root used instead of officialServerPath when validation mode is on.
        /// </summary>
        const string testServerPath = "http://validation.example/FCU_Updater/validation";

        /// <summary>
        /// Signature GetLatestFile uses to pick one path out of a catalogue entry; the device type
        /// lets one extractor serve several families and return null for the families it does not
        /// cover.
        /// </summary>
        private delegate string Extractor(MainForm.DevType deviceType, KeyValuePair<Version, Firmware> fw);

        /// <summary>
        /// Per-family caches filled by ParseXml. The Online dictionary is keyed by version and
        /// holds server URLs; the Local one holds paths of files already downloaded. The getters
        /// below clear and refill the Local dictionaries as well as the worker, so their contents
        /// reflect whichever call parsed last.
        /// </summary>
        Dictionary<Version, Firmware> FCUfirmwaresOnline = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> FCUfirmwaresLocal = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> FCU18firmwaresOnline = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> FCU18firmwaresLocal = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> LPfirmwaresOnline = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> LPfirmwaresLocal = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> CPfirmwaresOnline = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> CPfirmwaresLocal = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> TPfirmwaresOnline = new Dictionary<Version, Firmware>();
        Dictionary<Version, Firmware> TPfirmwaresLocal = new Dictionary<Version, Firmware>();


        /// <summary>
        /// Online catalogue URLs, local catalogue files and local firmware folders, all fixed by
        /// the constructor from the same base path and server root.
        /// </summary>
        readonly string FCUfirmwaresOnlinePath;
        readonly string FCU18firmwaresOnlinePath;
        readonly string LPfirmwaresOnlinePath;
        readonly string CPfirmwaresOnlinePath;
        readonly string TPfirmwaresOnlinePath;
        readonly string FCUfirmwareXmlLocalPath;
        readonly string FCU18firmwareXmlLocalPath;
        readonly string LPfirmwareXmlLocalPath;
        readonly string CPfirmwareXmlLocalPath;
        readonly string TPfirmwareXmlLocalPath;
        readonly string FCUfirmwareLocalPath;
        readonly string FCU18firmwareLocalPath;
        readonly string LPfirmwareLocalPath;
        readonly string CPfirmwareLocalPath;
        readonly string TPfirmwareLocalPath;
        readonly string sedonaLocalPath;
        readonly string manifestsLocalPath;

        /// <summary>
        /// One worker shared by PerformFirmwareCheck and by every getter that finds its local
        /// catalogue missing. Starting it is always guarded by IsBusy, so at most one check runs at
        /// a time.
        /// </summary>
        BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Selects the check-only branch of DoWork; it stays set between runs because only the
        /// two-argument PerformFirmwareCheck writes it.
        /// </summary>
        bool onlyCheckFirmwares;
        bool validationMode = false;

        /// <summary>
        /// Decides validation mode from the command line and derives every path from it. Nothing
        /// here touches the disk or the network.
        /// </summary>
        public FirmwareChecker()
        {                      
            string[] arguments = Environment.GetCommandLineArgs();


            // Validation mode is on only when the first real argument is exactly "QD"; index 0 is
            // the program path.
            if (arguments.Length > 1 && arguments[1] != null && arguments[1].Equals("QD"))
            {
                validationMode = true;
            }

            string basePath;
            string serverPath;

            // In validation mode all local files live under a Validation subfolder of the
            // application folder and catalogues are fetched from testServerPath, so validation
            // data never mixes with normal data.
            if (validationMode)
            {
                basePath = PathHelper.AppPath + "\\Validation\\";
                serverPath = testServerPath;
            }
            else
            {
                basePath = PathHelper.AppPath;
                serverPath = officialServerPath;
            }

            // Each local path is the base path plus a fixed suffix, for example AppPath +
            // "\\FCUFirmwares.xml" for the FCU catalogue and AppPath + "\\firmwares\\FCU" for its
            // version folders.
            FCUfirmwareXmlLocalPath = basePath + "\\FCUFirmwares.xml";
            FCU18firmwareXmlLocalPath = basePath + "\\FCU18Firmwares.xml";
            LPfirmwareXmlLocalPath = basePath + "\\LPFirmwares.xml";
            CPfirmwareXmlLocalPath = basePath + "\\CPfirmwares.xml";
            TPfirmwareXmlLocalPath = basePath + "\\TPFirmwares.xml";
            FCUfirmwareLocalPath = basePath + "\\firmwares\\FCU";
            FCU18firmwareLocalPath = basePath + "\\firmwares\\FCU18";
            LPfirmwareLocalPath = basePath + "\\firmwares\\LP";
            CPfirmwareLocalPath = basePath + "\\firmwares\\CP";
            TPfirmwareLocalPath = basePath + "\\firmwares\\TP";
            sedonaLocalPath = basePath + "\\sedona";
            manifestsLocalPath = basePath + "\\sedona\\manifests";
            // Online catalogue names match the local ones, so a downloaded catalogue entry and its
            // local copy are compared by the same version keys.
            FCUfirmwaresOnlinePath = serverPath + "/FCUFirmwares.xml";
            FCU18firmwaresOnlinePath = serverPath + "/FCU18Firmwares.xml";
            LPfirmwaresOnlinePath = serverPath + "/LPFirmwares.xml";
            CPfirmwaresOnlinePath = serverPath + "/CPfirmwares.xml";
            TPfirmwaresOnlinePath = serverPath + "/TPFirmwares.xml";
        }

        /// <summary>
        /// Is application in validation mode
        /// </summary>
        /// <returns>True if application is in validation mode, false otherwise</returns>
        public bool isValidationMode()
        {
            return validationMode;
        }

        /// <summary>
        /// Downloads firmwares
        /// </summary>
        public void PerformFirmwareCheck()
        {
            // Removing the handler before adding it keeps exactly one DoWork subscription no
            // matter how often this is called, so one run never executes the check twice.
            worker.DoWork -= new DoWorkEventHandler(FirmwareChecker_DoWork);
            worker.DoWork += new DoWorkEventHandler(FirmwareChecker_DoWork);
            // If the worker is already busy the call only refreshes subscriptions and no second
            // run is queued.
            worker.WorkerSupportsCancellation = true;
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Downloads firmwares
        /// </summary>
        public void PerformFirmwareCheck(RunWorkerCompletedEventHandler completed, bool onlyCheck = false)
        {
            // The flag is written before the busy check, so it also takes effect on the next run
            // started by a getter.
            onlyCheckFirmwares = onlyCheck;
            worker.DoWork -= new DoWorkEventHandler(FirmwareChecker_DoWork);
            worker.DoWork += new DoWorkEventHandler(FirmwareChecker_DoWork);
            // The completed handler is also removed and re-added so repeated calls with the same
            // delegate do not make it fire more than once; handlers from earlier calls with
            // different delegates stay attached.
            worker.RunWorkerCompleted -= completed;
            worker.RunWorkerCompleted += completed;
            worker.WorkerSupportsCancellation = true;
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Runs on the worker thread and always leaves a FirmwareCheckerWorkFinishedMessages value
        /// in e.Result for the completed handler. The check-only branch only compares catalogues.
        /// The full branch fetches tool files, creates folders, then compares and downloads each
        /// family in the fixed order FCU, FCU18, LP, CP, TP.
        /// </summary>
        void FirmwareChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Check-only mode is honoured only when all five local catalogues exist. If any is
            // missing, the full download path runs even though only a check was asked for.
            if (onlyCheckFirmwares && File.Exists(FCUfirmwareXmlLocalPath) && File.Exists(FCU18firmwareXmlLocalPath) && File.Exists(LPfirmwareXmlLocalPath) && File.Exists(CPfirmwareXmlLocalPath) && File.Exists(TPfirmwareXmlLocalPath))
            {
                bool isNewFirmware = false;
                try
                {
                    // The bitwise OR with assignment evaluates every family even after one reports
                    // new firmware, so every Online dictionary is refreshed.
                    isNewFirmware |= CheckIfThereIsNewFCUFirmware();
                    isNewFirmware |= CheckIfThereIsNewFCU18Firmware();
                    isNewFirmware |= CheckIfThereIsNewLPFirmware();
                    isNewFirmware |= CheckIfThereIsNewCPFirmware();
                    isNewFirmware |= CheckIfThereIsNewTPFirmware();
                }
                catch (WebException)
                {
                    // A WebException here comes only from opening an online catalogue. Since every
                    // local catalogue exists, the result reports working offline.
                    e.Result = FirmwareCheckerWorkFinishedMessages.NoInternetButNecessaryFilesExist;
                    return;
                }

                // Example: FCU reports a new version and the other four report none, so
                // isNewFirmware is true and the result is NewFirmwaresAvailableToDownload.
                e.Result = isNewFirmware
                    ? FirmwareCheckerWorkFinishedMessages.NewFirmwaresAvailableToDownload
                    : FirmwareCheckerWorkFinishedMessages.NoNewFirmwares;
            }
            else
            {
                // Tool files are fetched before anything else; if any download fails the run stops
                // here with nothing compared.
                if (!CheckNecessaryFiles())
                {
                    e.Result = FirmwareCheckerWorkFinishedMessages.NoNecessaryFiles;
                    return;
                }

                // Folder creation runs before the comparisons, so FCUfirmwaresLocal holds whatever
                // an earlier parse left in it, which is empty on a fresh instance.
                CheckFolders();

                bool isNewFCUFirmware;
                bool isNewFCU18Firmware;
                bool isNewLPFirmware;
                bool isNewCPFirmware;
                bool isNewTPFirmware;

                // All five comparisons finish before any download starts, so each Online
                // dictionary is already filled when the downloads begin; CheckFirmwares parses the
                // online catalogue again anyway.
                try
                {
                    isNewFCUFirmware = CheckIfThereIsNewFCUFirmware();
                    isNewFCU18Firmware = CheckIfThereIsNewFCU18Firmware();
                    isNewLPFirmware = CheckIfThereIsNewLPFirmware();
                    isNewCPFirmware = CheckIfThereIsNewCPFirmware();
                    isNewTPFirmware = CheckIfThereIsNewTPFirmware();
                }
                catch (WebException)
                {
                    // On a full run a WebException from any online catalogue ends the run with
                    // NoNecessaryFiles, even when local catalogues exist.
                    e.Result = FirmwareCheckerWorkFinishedMessages.NoNecessaryFiles;
                    return;
                }

                // Preset failure result; it stays unless a failed family has a local catalogue or
                // the run reaches the final assignment.
                e.Result = FirmwareCheckerWorkFinishedMessages.NoFirmwareFiles;

                //FCU
                if (isNewFCUFirmware && !CheckAndDownloadFCUFirmwares())
                {
                    // A failed download stops the whole run, so later families are neither
                    // downloaded nor reported. Example: if LP fails, CP and TP are skipped. The
                    // result becomes NoInternetButNecessaryFilesExist if the LP catalogue exists
                    // and otherwise stays NoFirmwareFiles.
                    if (File.Exists(FCUfirmwareXmlLocalPath))
                    {
                        e.Result = FirmwareCheckerWorkFinishedMessages.NoInternetButNecessaryFilesExist;
                    }

                    return;
                }
                //FCU18
                if (isNewFCU18Firmware && !CheckAndDownloadFCU18Firmwares())
                {
                    if (File.Exists(FCU18firmwareXmlLocalPath))
                    {
                        e.Result = FirmwareCheckerWorkFinishedMessages.NoInternetButNecessaryFilesExist;
                    }

                    return;
                }
                //LP
                if (isNewLPFirmware && !CheckAndDownloadLPFirmwares())
                {
                    if (File.Exists(LPfirmwareXmlLocalPath))
                    {
                        e.Result = FirmwareCheckerWorkFinishedMessages.NoInternetButNecessaryFilesExist;
                    }

                    return;
                }
                //CP
                if (isNewCPFirmware && !CheckAndDownloadCPFirmwares())
                {
                    if (File.Exists(CPfirmwareXmlLocalPath))
                    {
                        e.Result = FirmwareCheckerWorkFinishedMessages.NoInternetButNecessaryFilesExist;
                    }

                    return;
                }
                //TP
                if (isNewTPFirmware && !CheckAndDownloadTPFirmwares())
                {
                    if (File.Exists(TPfirmwareXmlLocalPath))
                    {
                        e.Result = FirmwareCheckerWorkFinishedMessages.NoInternetButNecessaryFilesExist;
                    }

                    return;
                }

                // Reached only when every needed download succeeded; OperationCompleted if at
                // least one family had new versions, otherwise NoNewFirmwares.
                e.Result = (isNewFCUFirmware || isNewLPFirmware || isNewCPFirmware || isNewTPFirmware || isNewFCU18Firmware)
                    ? FirmwareCheckerWorkFinishedMessages.OperationCompleted
                    : FirmwareCheckerWorkFinishedMessages.NoNewFirmwares;
            }
        }

        /// <summary>
        /// The five CheckIfThereIsNew wrappers differ only in which path set and dictionary pair
        /// they pass; firmwareFolderLocalPath stays null because comparing needs no folder.
        /// </summary>
        bool CheckIfThereIsNewFCUFirmware()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = FCUfirmwaresOnlinePath,
                firmwaresLocalPath = FCUfirmwareXmlLocalPath,
                firmwaresOnline = FCUfirmwaresOnline,
                firmwaresLocal = FCUfirmwaresLocal
            };

            return CheckIfThereIsNewFirmware(cfp);
        }

        bool CheckIfThereIsNewFCU18Firmware()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = FCU18firmwaresOnlinePath,
                firmwaresLocalPath = FCU18firmwareXmlLocalPath,
                firmwaresOnline = FCU18firmwaresOnline,
                firmwaresLocal = FCU18firmwaresLocal
            };

            return CheckIfThereIsNewFirmware(cfp);
        }

        bool CheckIfThereIsNewLPFirmware()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = LPfirmwaresOnlinePath,
                firmwaresLocalPath = LPfirmwareXmlLocalPath,
                firmwaresOnline = LPfirmwaresOnline,
                firmwaresLocal = LPfirmwaresLocal
            };

            return CheckIfThereIsNewFirmware(cfp);
        }

        bool CheckIfThereIsNewCPFirmware()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = CPfirmwaresOnlinePath,
                firmwaresLocalPath = CPfirmwareXmlLocalPath,
                firmwaresOnline = CPfirmwaresOnline,
                firmwaresLocal = CPfirmwaresLocal
            };

            return CheckIfThereIsNewFirmware(cfp);
        }

        bool CheckIfThereIsNewTPFirmware()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = TPfirmwaresOnlinePath,
                firmwaresLocalPath = TPfirmwareXmlLocalPath,
                firmwaresOnline = TPfirmwaresOnline,
                firmwaresLocal = TPfirmwaresLocal
            };

            return CheckIfThereIsNewFirmware(cfp);
        }

        /// <summary>
        /// Returns true when the local catalogue is missing or lacks at least one version listed
        /// online. Example: online {1.0, 1.1} against local {1.0} gives true, and online {1.0}
        /// against local {1.0, 1.1} gives false. Extra local versions and changed content under an
        /// existing version are not detected.
        /// </summary>
        bool CheckIfThereIsNewFirmware(CheckFirmwareParameters cfp)
        {
            // Cleared up front so a failed fetch leaves the dictionary empty rather than holding
            // the previous run's entries.
            cfp.firmwaresOnline.Clear();
            // DTD processing is prohibited on every catalogue read, online or local.
            XmlTextReader reader = new XmlTextReader(cfp.firmwaresOnlinePath) { DtdProcessing = DtdProcessing.Prohibit };

            try
            {
                // MoveToContent is the first read, so a network or parse failure surfaces here.
                reader.MoveToContent();
            }
            catch (WebException)
            {
                // A WebException is rethrown for DoWork to turn into a result code.
                reader.Close();
                throw;
            }
            catch
            {
                reader.Close();
                // Any other failure, such as malformed XML, counts as "no new firmware" for this
                // family instead of stopping the run.
                return false;
            }

            // ParseXml keeps the same reader, already positioned on the root element, and fills
            // the dictionary from there.
            ParseXml(reader, cfp.firmwaresOnline);
            reader.Close();

            // The local dictionary is replaced only when its file exists; if the file is missing
            // it keeps its previous contents, but they are never read on that path.
            if (File.Exists(cfp.firmwaresLocalPath))
            {
                reader = new XmlTextReader(cfp.firmwaresLocalPath) { DtdProcessing = DtdProcessing.Prohibit };
                ParseXml(reader, cfp.firmwaresLocal);
                reader.Close();

                // Only the keys are compared; a version is new when the local catalogue has no
                // entry with an equal Version.
                foreach (KeyValuePair<Version, Firmware> onlineFw in cfp.firmwaresOnline)
                {
                    if (!cfp.firmwaresLocal.ContainsKey(onlineFw.Key))
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                // No local catalogue yet means every online version counts as new.
                return true;
            }
        }

        /// <summary>
        /// The CheckAndDownload wrappers add the family's firmware folder so CheckFirmwares knows
        /// where to store the files for each version.
        /// </summary>
        bool CheckAndDownloadFCUFirmwares()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = FCUfirmwaresOnlinePath,
                firmwaresLocalPath = FCUfirmwareXmlLocalPath,
                firmwareFolderLocalPath = FCUfirmwareLocalPath,
                firmwaresOnline = FCUfirmwaresOnline,
                firmwaresLocal = FCUfirmwaresLocal
            };

            return CheckFirmwares(cfp);
        }

        bool CheckAndDownloadFCU18Firmwares()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = FCU18firmwaresOnlinePath,
                firmwaresLocalPath = FCU18firmwareXmlLocalPath,
                firmwareFolderLocalPath = FCU18firmwareLocalPath,
                firmwaresOnline = FCU18firmwaresOnline,
                firmwaresLocal = FCU18firmwaresLocal
            };

            return CheckFirmwares(cfp);
        }

        bool CheckAndDownloadLPFirmwares()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = LPfirmwaresOnlinePath,
                firmwaresLocalPath = LPfirmwareXmlLocalPath,
                firmwareFolderLocalPath = LPfirmwareLocalPath,
                firmwaresOnline = LPfirmwaresOnline,
                firmwaresLocal = LPfirmwaresLocal
            };

            return CheckFirmwares(cfp);
        }

        bool CheckAndDownloadCPFirmwares()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = CPfirmwaresOnlinePath,
                firmwaresLocalPath = CPfirmwareXmlLocalPath,
                firmwareFolderLocalPath = CPfirmwareLocalPath,
                firmwaresOnline = CPfirmwaresOnline,
                firmwaresLocal = CPfirmwaresLocal
            };

            return CheckFirmwares(cfp);
        }

        bool CheckAndDownloadTPFirmwares()
        {
            CheckFirmwareParameters cfp = new CheckFirmwareParameters
            {
                firmwaresOnlinePath = TPfirmwaresOnlinePath,
                firmwaresLocalPath = TPfirmwareXmlLocalPath,
                firmwareFolderLocalPath = TPfirmwareLocalPath,
                firmwaresOnline = TPfirmwaresOnline,
                firmwaresLocal = TPfirmwaresLocal
            };

            return CheckFirmwares(cfp);
        }

        /// <summary>
        /// Brings one family's local catalogue up to date with the online one and returns false on
        /// any fetch or download failure. If the local catalogue exists, each missing version is
        /// downloaded and appended, and the file is saved after each version. Otherwise a new
        /// catalogue is built from every online version and saved once at the end.
        /// </summary>
        bool CheckFirmwares(CheckFirmwareParameters cfp)
        {
            // The online catalogue is read again instead of trusting the dictionary filled by
            // CheckIfThereIsNewFirmware, so it reflects the server at download time.
            cfp.firmwaresOnline.Clear();
            XmlTextReader reader = new XmlTextReader(cfp.firmwaresOnlinePath) { DtdProcessing = DtdProcessing.Prohibit };

            try
            {
                // Unlike the comparison step, every failure here, network or otherwise, is
                // reported as false.
                reader.MoveToContent();
            }
            catch
            {
                reader.Close();
                return false;
            }

            ParseXml(reader, cfp.firmwaresOnline);
            reader.Close();

            // This branch appends to the existing file, so entries already on disk are never
            // rewritten or removed.
            if (File.Exists(cfp.firmwaresLocalPath))
            {
                reader = new XmlTextReader(cfp.firmwaresLocalPath) { DtdProcessing = DtdProcessing.Prohibit };
                ParseXml(reader, cfp.firmwaresLocal);
                reader.Close();

                // Versions are processed in the dictionary's enumeration order. A failure part-way
                // through returns false after earlier versions have already been saved, so a later
                // run picks up only what is still missing.
                foreach (KeyValuePair<Version, Firmware> onlineFw in cfp.firmwaresOnline)
                {
                    if (!cfp.firmwaresLocal.ContainsKey(onlineFw.Key))
                    {
                        // The local catalogue is reloaded from disk for each missing version, so
                        // the document includes the entries saved on earlier passes of this loop.
                        XDocument actFw = XDocument.Load(cfp.firmwaresLocalPath);

                        using (WebClient webClient = new WebClient())
                        {
                            // Each version gets its own folder named by Version.ToString, for
                            // example firmwares\FCU\2.1.3 for version 2.1.3; CreateDirectory also
                            // creates missing parent folders.
                            string fwPath = Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString());

                            if (!Directory.Exists(fwPath))
                            {
                                Directory.CreateDirectory(fwPath);
                            }

                            try
                            {
                                // Every path field present on the entry is downloaded, whatever
                                // the family. Each file keeps the name taken from its URL and
                                // lands in the version folder.
                                if (onlineFw.Value.LPFirmwarePath != null)
                                {
                                    webClient.DownloadFile(onlineFw.Value.LPFirmwarePath, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.LPFirmwarePath)));
                                }
                                if (onlineFw.Value.CPfirmwarePath != null)
                                {
                                    webClient.DownloadFile(onlineFw.Value.CPfirmwarePath, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.CPfirmwarePath)));
                                }
                                if (onlineFw.Value.TPFirmwarePath != null)
                                {
                                    webClient.DownloadFile(onlineFw.Value.TPFirmwarePath, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.TPFirmwarePath)));
                                }
                                if (onlineFw.Value.FirmwareWithApplication != null)
                                {
                                    webClient.DownloadFile(onlineFw.Value.FirmwareWithApplication, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.FirmwareWithApplication)));
                                }
                                if (onlineFw.Value.FirmwareWithoutApplication != null)
                                {
                                    webClient.DownloadFile(onlineFw.Value.FirmwareWithoutApplication, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.FirmwareWithoutApplication)));
                                }
                                if (onlineFw.Value.FCU18firmware != null)
                                {
                                    webClient.DownloadFile(onlineFw.Value.FCU18firmware, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.FCU18firmware)));
                                }
                                if (onlineFw.Value.DefaultApplication != null)
                                {
                                    webClient.DownloadFile(onlineFw.Value.DefaultApplication, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.DefaultApplication)));
                                }

                                // Manifests go to a shared folder per manifest name under
                                // sedona\manifests rather than the version folder, so versions
                                // that share a manifest file name overwrite each other's copy.
                                foreach (KeyValuePair<string, string> manifest in onlineFw.Value.Manifests)
                                {
                                    string manifestFolder = Path.Combine(manifestsLocalPath, manifest.Key);

                                    if (!Directory.Exists(manifestFolder))
                                    {
                                        Directory.CreateDirectory(manifestFolder);
                                    }

                                    webClient.DownloadFile(manifest.Value, Path.Combine(manifestFolder, Path.GetFileName(manifest.Value)));
                                }
                            }
                            catch
                            {
                                // Any download or folder error aborts the whole family with false;
                                // this version is not added to the catalogue, though files already
                                // written stay on disk.
                                return false;
                            }
                        }

                        // The shape of the appended entry is chosen by which fields are set,
                        // checked in this order: both FCU images, then FCU18 firmware plus default
                        // application, then LP, CP, TP. An entry matching none of them is
                        // downloaded but never recorded, so it counts as new again on the next
                        // check.
                        if (onlineFw.Value.FirmwareWithApplication != null && onlineFw.Value.FirmwareWithoutApplication != null)
                        {
                            XElement[] manifestsXEL = new XElement[onlineFw.Value.Manifests.Count];

                            int i = 0;
                            foreach (KeyValuePair<string, string> manifest in onlineFw.Value.Manifests)
                            {
                                // Each manifest element is named by its manifest key and holds the
                                // local file path, which ParseXml later reads back into Manifests
                                // under the same key.
                                manifestsXEL[i] = new XElement(manifest.Key, Path.Combine(manifestsLocalPath, manifest.Key, Path.GetFileName(manifest.Value)));

                                i++;
                            }

                            // The appended entry reuses the online element names but holds local
                            // paths built the same way as the download targets, so the getters
                            // return files on disk. This assumes the local root element is
                            // "firmwares".
                            actFw.Element("firmwares").Add
                            (
                                new XElement("firmware",
                                    new XElement("version", onlineFw.Key),
                                    new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                    new XElement("firmwareWithApplication", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.FirmwareWithApplication))),
                                    new XElement("firmwareWithoutApplication", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.FirmwareWithoutApplication))),
                                    manifestsXEL
                                )
                            );
                        }
                        else if (onlineFw.Value.FCU18firmware != null && onlineFw.Value.DefaultApplication != null)
                        {
                            XElement[] manifestsXEL = new XElement[onlineFw.Value.Manifests.Count];

                            int i = 0;
                            foreach (KeyValuePair<string, string> manifest in onlineFw.Value.Manifests)
                            {
                                manifestsXEL[i] = new XElement(manifest.Key, Path.Combine(manifestsLocalPath, manifest.Key, Path.GetFileName(manifest.Value)));

                                i++;
                            }

                            actFw.Element("firmwares").Add
                            (
                                new XElement("firmware",
                                    new XElement("version", onlineFw.Key),
                                    new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                    new XElement("FCU18firmware", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.FCU18firmware))),
                                    new XElement("defaultApplication", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.DefaultApplication))),
                                    manifestsXEL
                                )
                            );
                        }
                        else if (onlineFw.Value.LPFirmwarePath != null)
                        {
                            // The LP entry is written under "firmwarePath", the element ParseXml
                            // maps back to LPFirmwarePath.
                            actFw.Element("firmwares").Add
                                (
                                new XElement("firmware",
                                    new XElement("version", onlineFw.Key),
                                    new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                    new XElement("firmwarePath", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.LPFirmwarePath)))
                                )
                            );
                        }
                        else if (onlineFw.Value.CPfirmwarePath != null)
                        {
                            actFw.Element("firmwares").Add
                                (
                                new XElement("firmware",
                                    new XElement("version", onlineFw.Key),
                                    new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                    new XElement("CPfirmwarePath", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.CPfirmwarePath)))
                                )
                            );
                        }
                        else if (onlineFw.Value.TPFirmwarePath != null)
                        {
                            actFw.Element("firmwares").Add
                                (
                                new XElement("firmware",
                                    new XElement("version", onlineFw.Key),
                                    new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                    new XElement("TPFirmwarePath", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.TPFirmwarePath)))
                                )
                            );
                        }

                        // Saving after each version keeps the file consistent with what was
                        // downloaded even if a later version fails.
                        actFw.Save(cfp.firmwaresLocalPath);
                    }
                }

                // Reached when every missing version was downloaded, including the case where none
                // was missing.
                return true;
            }
            else
            {
                // No local catalogue exists yet, so a fresh document with declaration and an empty
                // "firmwares" root is built in memory.
                XDocument actFw = new XDocument(new XDeclaration("1.0", "utf-8", null));
                XElement fw = new XElement("firmwares");
                actFw.Add(fw);

                // Same download and entry-building steps as the other branch, but for every online
                // version, because nothing is known locally.
                foreach (KeyValuePair<Version, Firmware> onlineFw in cfp.firmwaresOnline)
                {
                    using (WebClient webClient = new WebClient())
                    {
                        string fwPath = Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString());

                        if (!Directory.Exists(fwPath))
                        {
                            Directory.CreateDirectory(fwPath);
                        }

                        try
                        {
                            if (onlineFw.Value.LPFirmwarePath != null)
                            {
                                webClient.DownloadFile(onlineFw.Value.LPFirmwarePath, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.LPFirmwarePath)));
                            }
                            if (onlineFw.Value.CPfirmwarePath != null)
                            {
                                webClient.DownloadFile(onlineFw.Value.CPfirmwarePath, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.CPfirmwarePath)));
                            }
                            if (onlineFw.Value.TPFirmwarePath != null)
                            {
                                webClient.DownloadFile(onlineFw.Value.TPFirmwarePath, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.TPFirmwarePath)));
                            }
                            if (onlineFw.Value.FirmwareWithApplication != null)
                            {
                                webClient.DownloadFile(onlineFw.Value.FirmwareWithApplication, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.FirmwareWithApplication)));
                            }
                            if (onlineFw.Value.FirmwareWithoutApplication != null)
                            {
                                webClient.DownloadFile(onlineFw.Value.FirmwareWithoutApplication, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.FirmwareWithoutApplication)));
                            }
                            if (onlineFw.Value.FCU18firmware != null)
                            {
                                webClient.DownloadFile(onlineFw.Value.FCU18firmware, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.FCU18firmware)));
                            }
                            if (onlineFw.Value.DefaultApplication != null)
                            {
                                webClient.DownloadFile(onlineFw.Value.DefaultApplication, Path.Combine(fwPath, Path.GetFileName(onlineFw.Value.DefaultApplication)));
                            }

                            foreach (KeyValuePair<string, string> manifest in onlineFw.Value.Manifests)
                            {
                                string manifestFolder = Path.Combine(manifestsLocalPath, manifest.Key);

                                if (!Directory.Exists(manifestFolder))
                                {
                                    Directory.CreateDirectory(manifestFolder);
                                }

                                webClient.DownloadFile(manifest.Value, Path.Combine(manifestFolder, Path.GetFileName(manifest.Value)));
                            }
                        }
                        catch
                        {
                            // Returning here leaves the in-memory document unsaved, so no local
                            // catalogue is created at all. The next check then treats every
                            // version as new again and downloads all of them once more.
                            return false;
                        }
                    }

                    if (onlineFw.Value.FirmwareWithApplication != null && onlineFw.Value.FirmwareWithoutApplication != null)
                    {
                        XElement[] manifestsXEL = new XElement[onlineFw.Value.Manifests.Count];

                        int i = 0;
                        foreach (KeyValuePair<string, string> manifest in onlineFw.Value.Manifests)
                        {
                            manifestsXEL[i] = new XElement(manifest.Key, Path.Combine(manifestsLocalPath, manifest.Key, Path.GetFileName(manifest.Value)));

                            i++;
                        }

                        actFw.Element("firmwares").Add
                        (
                            new XElement("firmware",
                                new XElement("version", onlineFw.Key),
                                new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                new XElement("firmwareWithApplication", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.FirmwareWithApplication))),
                                new XElement("firmwareWithoutApplication", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.FirmwareWithoutApplication))),
                                manifestsXEL
                            )
                        );
                    }
                    else if (onlineFw.Value.FCU18firmware != null && onlineFw.Value.DefaultApplication != null)
                    {
                        XElement[] manifestsXEL = new XElement[onlineFw.Value.Manifests.Count];

                        int i = 0;
                        foreach (KeyValuePair<string, string> manifest in onlineFw.Value.Manifests)
                        {
                            manifestsXEL[i] = new XElement(manifest.Key, Path.Combine(manifestsLocalPath, manifest.Key, Path.GetFileName(manifest.Value)));

                            i++;
                        }

                        actFw.Element("firmwares").Add
                        (
                            new XElement("firmware",
                                new XElement("version", onlineFw.Key),
                                new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                new XElement("FCU18firmware", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.FCU18firmware))),
                                new XElement("defaultApplication", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.DefaultApplication))),
                                manifestsXEL
                            )
                        );
                    }
                    else if (onlineFw.Value.LPFirmwarePath != null)
                    {
                        actFw.Element("firmwares").Add
                            (
                            new XElement("firmware",
                                new XElement("version", onlineFw.Key),
                                new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                new XElement("firmwarePath", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.LPFirmwarePath)))
                            )
                        );
                    }
                    else if (onlineFw.Value.CPfirmwarePath != null)
                    {
                        actFw.Element("firmwares").Add
                            (
                            new XElement("firmware",
                                new XElement("version", onlineFw.Key),
                                new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                new XElement("CPfirmwarePath", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.CPfirmwarePath)))
                            )
                        );
                    }
                    else if (onlineFw.Value.TPFirmwarePath != null)
                    {
                        actFw.Element("firmwares").Add
                            (
                            new XElement("firmware",
                                new XElement("version", onlineFw.Key),
                                new XElement("minHwVersion", onlineFw.Value.MinHwVersion),
                                new XElement("TPFirmwarePath", Path.Combine(cfp.firmwareFolderLocalPath, onlineFw.Key.ToString(), Path.GetFileName(onlineFw.Value.TPFirmwarePath)))
                            )
                        );
                    }
                }

                // Written only after every version succeeded; an empty online catalogue still
                // produces a file holding an empty root.
                actFw.Save(cfp.firmwaresLocalPath);
                return true;
            }
        }

        /// <summary>
        /// Makes sure the tool folders exist and fetches each of the four tool files that is not
        /// already on disk; existing files are never replaced. Returns false if any download
        /// throws, in which case files fetched before the failure remain.
        /// </summary>
        bool CheckNecessaryFiles()
        {
            // The manifests folder is created here as well because CheckFirmwares downloads into
            // its subfolders.
            CheckAndCreateFolder(Path.Combine(sedonaLocalPath, "apps"));
            CheckAndCreateFolder(Path.Combine(sedonaLocalPath, "bin"));
            CheckAndCreateFolder(Path.Combine(sedonaLocalPath, "lib"));
            CheckAndCreateFolder(Path.Combine(sedonaLocalPath, "manifests"));

            using (WebClient webClient = new WebClient())
            {
                try
                {
                    // The URL mirrors the local relative path, for example sedona\bin\sedonac.exe
                    // is fetched from officialServerPath + "/sedona/bin/sedonac.exe".
                    string sedonac = Path.Combine(sedonaLocalPath, "bin", "sedonac.exe");
                    if (!File.Exists(sedonac))
                    {
                        webClient.DownloadFile(officialServerPath + "/sedona/bin/sedonac.exe", sedonac);
                    }

                    string sedonajar = Path.Combine(sedonaLocalPath, "lib", "sedona.jar");
                    if (!File.Exists(sedonajar))
                    {
                        webClient.DownloadFile(officialServerPath + "/sedona/lib/sedona.jar", sedonajar);
                    }

                    string sedonaprop = Path.Combine(sedonaLocalPath, "lib", "sedona.properties");
                    if (!File.Exists(sedonaprop))
                    {
                        webClient.DownloadFile(officialServerPath + "/sedona/lib/sedona.properties", sedonaprop);
                    }

                    string sedonacjar = Path.Combine(sedonaLocalPath, "lib", "sedonac.jar");
                    if (!File.Exists(sedonacjar))
                    {
                        webClient.DownloadFile(officialServerPath + "/sedona/lib/sedonac.jar", sedonacjar);
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates the FCU and FCU18 firmware folders, the tool subfolders, and one folder per
        /// known FCU version and manifest name. LP, CP and TP folders are not created here;
        /// CheckFirmwares creates them when it makes a version folder.
        /// </summary>
        void CheckFolders()
        {
            CheckAndCreateFolder(FCUfirmwareLocalPath);
            CheckAndCreateFolder(FCU18firmwareLocalPath);
            CheckAndCreateFolder(Path.Combine(sedonaLocalPath, "apps"));
            CheckAndCreateFolder(Path.Combine(sedonaLocalPath, "bin"));
            CheckAndCreateFolder(Path.Combine(sedonaLocalPath, "lib"));

            // Uses FCUfirmwaresLocal as last filled by any parse, so on a fresh instance no
            // version or manifest folders are made here.
            foreach (KeyValuePair<Version, Firmware> fw in FCUfirmwaresLocal)
            {
                CheckAndCreateFolder(Path.Combine(FCUfirmwareLocalPath, fw.Key.ToString()));

                foreach (KeyValuePair<string, string> manifest in fw.Value.Manifests)
                {
                    CheckAndCreateFolder(Path.Combine(sedonaLocalPath, "manifests", manifest.Key));
                }
            }
        }

        /// <summary>
        /// Creates the folder only if it does not exist.
        /// </summary>
        void CheckAndCreateFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Fills the dictionary from a catalogue by streaming through it. Each "firmware" start
        /// element begins a new Firmware, and the previous one is stored under the version read for
        /// it. Text nodes are assigned according to the last start element seen. The final entry is
        /// stored after the loop. Online and local catalogues share these element names, so the
        /// same parser serves both.
        /// </summary>
        static void ParseXml(XmlTextReader reader, Dictionary<Version, Firmware> firmwares)
        {
            Firmware fw = null;
            Version version = null;
            // The version is kept apart from the Firmware object because it becomes the dictionary
            // key rather than a field.
            string currentElement = "";

            try
            {
                // If the reader cannot reach content the dictionary is left untouched, including
                // any entries from an earlier parse.
                reader.MoveToContent();
            }
            catch
            {
                return;
            }

            // Cleared only after the reader is known to work, so callers that already cleared see
            // an empty dictionary and others see only this file's entries.
            firmwares.Clear();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Remembered so the next text node knows which field it belongs to; the root
                    // and the "firmware" elements themselves carry no text.
                    currentElement = reader.Name;
                    if (currentElement == "firmware")
                    {
                        // A new "firmware" start closes the previous entry. Example: for firmware
                        // A (version 1.0) followed by firmware B, A is added under 1.0 when B's
                        // start element is read.
                        if (fw != null)
                        {
                            // With duplicate versions the first entry wins and later ones are
                            // dropped.
                            if (!firmwares.ContainsKey(version))
                            {
                                firmwares.Add(version, fw);
                            }
                        }
                        fw = new Firmware();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text && reader.HasValue)
                {
                    if (fw != null)
                    {
                        // Text under unrecognised element names is ignored, as is text read before
                        // the first "firmware" element.
                        switch (currentElement)
                        {
                            case "version":
                                // The version text is parsed with the Version constructor, so it
                                // must have two to four numeric parts, for example "2.1.3".
                                version = new Version(reader.Value);
                                break;
                            case "minHwVersion":
                                fw.MinHwVersion = new Version(reader.Value);
                                break;
                            case "firmwarePath":
                                fw.LPFirmwarePath = reader.Value;
                                break;
                            case "CPfirmwarePath":
                                fw.CPfirmwarePath = reader.Value;
                                break;
                            case "TPFirmwarePath":
                                fw.TPFirmwarePath = reader.Value;
                                break;
                            case "firmwareWithApplication":
                                fw.FirmwareWithApplication = reader.Value;
                                break;
                            case "firmwareWithoutApplication":
                                fw.FirmwareWithoutApplication = reader.Value;
                                break;
                            case "FCU18firmware":
                                fw.FCU18firmware = reader.Value;
                                break;
                            case "defaultApplication":
                                fw.DefaultApplication = reader.Value;
                                break;
                            // The manifest cases each store the file path or URL under their own
                            // element name, which CheckFirmwares later uses as the manifest folder
                            // name.
                            case "control":
                                fw.Manifests.Add("control", reader.Value);
                                break;
                            case "inet":
                                fw.Manifests.Add("inet", reader.Value);
                                break;
                            case "eldaLio_BACnetMasterSlave":
                                fw.Manifests.Add("eldaLio_BACnetMasterSlave", reader.Value);
                                break;
                            case "eldaLio_FCU":
                                fw.Manifests.Add("eldaLio_FCU", reader.Value);
                                break;
                            case "eldaLio_ModbusAsyncNetwork":
                                fw.Manifests.Add("eldaLio_ModbusAsyncNetwork", reader.Value);
                                break;
                            case "eldaLio_RoomDevices_Modbus":
                                fw.Manifests.Add("eldaLio_RoomDevices_Modbus", reader.Value);
                                break;
                            case "eldaLio_AdvancedControl":
                                fw.Manifests.Add("eldaLio_AdvancedControl", reader.Value);
                                break;
                            case "eldaLio_platFCU":
                                fw.Manifests.Add("eldaLio_platFCU", reader.Value);
                                break;
                            case "eldaLio_Building":
                                fw.Manifests.Add("eldaLio_Building", reader.Value);
                                break;
                            case "sox":
                                fw.Manifests.Add("sox", reader.Value);
                                break;
                            case "sys":
                                fw.Manifests.Add("sys", reader.Value);
                                break;
                        }
                    }
                }
            }

            // Stores the last entry, which no following "firmware" start closes; a catalogue with
            // no entries adds nothing.
            if (fw != null && !firmwares.ContainsKey(version))
            {
                firmwares.Add(version, fw);
            }
        }

        /// <param name="deviceType">device type, for which the actual firmware version will be returned</param>
        /// <returns>actual firmware version for chosen device type</returns>
        public Version GetActualFirmwareVersion(DeviceType deviceType)
        {
            // FCU and SMA4 share the FCU catalogue; any other value throws. LP, CP and TP versions
            // are reached through their own public methods.
            switch (deviceType)
            {
                case DeviceType.FCU:
                case DeviceType.SMA4:
                    return FCUActualFirmwareVersion();
                case DeviceType.FCU18:
                    return FCU18ActualFirmwareVersion();
                default:
                    throw new ArgumentOutOfRangeException("deviceType");
            }
        }

        /// <returns>actual firmware version for FCU</returns>
        private Version FCUActualFirmwareVersion()
        {
            return ActualFirmwareVersion(FCUfirmwareXmlLocalPath, FCUfirmwaresLocal);
        }

        /// <returns>actual firmware version for FCU18</returns>
        private Version FCU18ActualFirmwareVersion()
        {
            return ActualFirmwareVersion(FCU18firmwareXmlLocalPath, FCU18firmwaresLocal);
        }

        /// <returns>actual firmware version for LP</returns>
        public Version LPActualFirmwareVersion()
        {
            return ActualFirmwareVersion(LPfirmwareXmlLocalPath, LPfirmwaresLocal);
        }

        /// <returns>actual firmware version for CP</returns>
        public Version CPActualFirmwareVersion()
        {
            return ActualFirmwareVersion(CPfirmwareXmlLocalPath, CPfirmwaresLocal);
        }

        /// <returns>actual firmware version for TP</returns>
        public Version TPActualFirmwareVersion()
        {
            return ActualFirmwareVersion(TPfirmwareXmlLocalPath, TPfirmwaresLocal);
        }


        /// <summary>
        /// Returns actual version of selected firmware.
        /// </summary>
        /// <param name="FirmwareXmlLocalPath">see class const variables</param>
        /// <param name="FirmwaresLocalDict">see class const variables</param>
        /// <returns>actual firmware version</returns>
        public Version ActualFirmwareVersion(string FirmwareXmlLocalPath, Dictionary<Version, Firmware> FirmwaresLocalDict)
        {
            if (File.Exists(FirmwareXmlLocalPath))
            {
                FirmwaresLocalDict.Clear();
                XmlTextReader reader = new XmlTextReader(FirmwareXmlLocalPath) { DtdProcessing = DtdProcessing.Prohibit };
                ParseXml(reader, FirmwaresLocalDict);
                reader.Close();
                // The result is the highest key of the freshly parsed dictionary.
                return GetLatestFirmwareVersionFromLocalPath(FirmwaresLocalDict);
            }
            else
            {
                // A missing catalogue starts a background check, which runs in whichever mode
                // onlyCheckFirmwares was last set to, and the caller gets 0.0 right away.
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
                return new Version();
            }
        }


        /// <summary>
        /// Get latest firmware version from file
        /// </summary>
        /// <param name="firmwaresLocal">a collection of firmwares</param>
        /// <returns>latest firmware version</returns>
        public Version GetLatestFirmwareVersionFromLocalPath(Dictionary<Version, Firmware> firmwaresLocal)
        {
            // Version is a reference type, so Enumerable.Max returns null rather than throwing
            // when the dictionary is empty.
            return firmwaresLocal.Keys.Max();
        }

        /// <summary>
        /// Get latest FCU firmware file
        /// </summary>
        /// <param name="withApplication">with or without application</param>
        /// <returns>latest FCU firmware file name</returns>
        public string FCUGetLatestFirmwareFile(bool withApplication)
        {
            // Without the application the FCU image under "firmwareWithoutApplication" is
            // returned; with it, the one under "firmwareWithApplication".
            if (!withApplication)
            {
                return GetLatestFile(MainForm.DevType.FCU, FCUfirmwareXmlLocalPath, FCUfirmwaresLocal, FirmwareExtractor);
            }
            else
            {
                return GetLatestFile(MainForm.DevType.FCU, FCUfirmwareXmlLocalPath, FCUfirmwaresLocal, FirmwareWithApplicationExtractor);
            }
        }

        /// <summary>
        /// Get latest FCU18 firmware file
        /// </summary>
        /// <returns>latest FCU18 firmware file name</returns>
        public string FCU18GetLatestFirmwareFile()
        {
            return GetLatestFile(MainForm.DevType.FCU18, FCU18firmwareXmlLocalPath, FCU18firmwaresLocal, FirmwareExtractor);
        }

        /// <summary>
        /// Get latest FCU18 application file
        /// </summary>
        /// <returns>latest FCU18 application file name</returns>
        public string FCU18GetLatestApplicationFile()
        {
            return GetLatestFile(MainForm.DevType.FCU18, FCU18firmwareXmlLocalPath, FCU18firmwaresLocal, ApplicationExtractor);
        }

        /// <summary>
        /// Returns the manifests of the highest version in the given catalogue, parsed into a
        /// private dictionary so the shared caches are untouched. The result is the Manifests
        /// dictionary of that parsed entry. It is empty when the file is missing, which also starts
        /// the worker, or when no version is above 0.0.
        /// </summary>
        Dictionary<string, string> GetLatestManifestsFromFile(string xmlPath)
        {
            Dictionary<string, string> latestManifests = new Dictionary<string, string>();
            if (File.Exists(xmlPath))
            {
                Dictionary<Version, Firmware> firmwaresLocal = new Dictionary<Version, Firmware>();

                using (XmlTextReader reader = new XmlTextReader(xmlPath) { DtdProcessing = DtdProcessing.Prohibit })
                {
                    ParseXml(reader, firmwaresLocal);
                }

                // Starting at 0.0 means an entry whose version is exactly 0.0 is never chosen.
                Version latestVersion = new Version(0, 0);
                foreach (KeyValuePair<Version, Firmware> pair in firmwaresLocal)
                {
                    if (pair.Key > latestVersion)
                    {
                        // Example: versions 1.2 and 1.10 compare numerically, so 1.10 wins and its
                        // manifests are returned.
                        latestManifests = pair.Value.Manifests;
                        latestVersion = pair.Key;
                    }
                }
            }
            else
            {
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }

            return latestManifests;
        }

        /// <summary>
        /// FCU and SMA4 share the FCU catalogue, FCU18 has its own, and any other device type gets
        /// an empty dictionary instead of an exception.
        /// </summary>
        public Dictionary<string, string> GetLatestManifestsForDevice(DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.FCU:
                case DeviceType.SMA4:
                    return GetLatestManifestsFromFile(FCUfirmwareXmlLocalPath);
                case DeviceType.FCU18:
                    return GetLatestManifestsFromFile(FCU18firmwareXmlLocalPath);
                default:
                    return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Get latest LP firmware file
        /// </summary>
        /// <returns>latest LP firmware file name</returns>
        public string LPGetLatestFirmwareFile()
        {
            return GetLatestFile(MainForm.DevType.LP, LPfirmwareXmlLocalPath, LPfirmwaresLocal, FirmwareExtractor);
        }

        /// <summary>
        /// Get latest CP firmware file
        /// </summary>
        /// <returns>latest CP firmware file name</returns>
        public string CPGetLatestFirmwareFile()
        {
            return GetLatestFile(MainForm.DevType.CP, CPfirmwareXmlLocalPath, CPfirmwaresLocal, FirmwareExtractor);
        }

        /// <summary>
        /// Get latest TP firmware file
        /// </summary>
        /// <returns>latest TP firmware file name</returns>
        public string TPGetLatestFirmwareFile()
        {
            return GetLatestFile(MainForm.DevType.TP, TPfirmwareXmlLocalPath, TPfirmwaresLocal, FirmwareExtractor);
        }



        /// <summary>
        /// Only FCU entries have an image bundled with the application; other families get null.
        /// </summary>
        private string FirmwareWithApplicationExtractor(MainForm.DevType deviceType, KeyValuePair<Version, Firmware> fw)
        {
            return deviceType == MainForm.DevType.FCU ? fw.Value.FirmwareWithApplication : null;
        }

        /// <summary>
        /// Maps each family to the field holding its firmware image; for FCU this is the image
        /// without the application.
        /// </summary>
        private string FirmwareExtractor(MainForm.DevType deviceType, KeyValuePair<Version, Firmware> fw)
        {
            switch (deviceType)
            {
                case MainForm.DevType.FCU:
                    return fw.Value.FirmwareWithoutApplication;
                case MainForm.DevType.FCU18:
                    return fw.Value.FCU18firmware;
                case MainForm.DevType.LP:
                    return fw.Value.LPFirmwarePath;
                case MainForm.DevType.CP:
                    return fw.Value.CPfirmwarePath;
                case MainForm.DevType.TP:
                    return fw.Value.TPFirmwarePath;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only FCU18 entries have a separate default application; other families get null.
        /// </summary>
        private string ApplicationExtractor(MainForm.DevType deviceType, KeyValuePair<Version, Firmware> fw)
        {
            return deviceType == MainForm.DevType.FCU18 ? fw.Value.DefaultApplication : null;
        }

        /// <summary>
        /// Re-parses the local catalogue into the family's shared dictionary and returns the
        /// extractor's choice for the highest version. The three outcomes differ: null when the
        /// catalogue is missing (the worker is started), an empty string when no version is above
        /// 0.0, and possibly null when the extractor does not cover the family.
        /// </summary>
        string GetLatestFile(MainForm.DevType deviceType, string xmlLocalPath, Dictionary<Version, Firmware> FirmwaresLocal, Extractor extractor)
        {
            if (File.Exists(xmlLocalPath))
            {
                // Clearing first guarantees the dictionary matches the file even if ParseXml
                // cannot reach content and returns early.
                FirmwaresLocal.Clear();
                using (XmlTextReader reader = new XmlTextReader(xmlLocalPath) { DtdProcessing = DtdProcessing.Prohibit })
                {
                    ParseXml(reader, FirmwaresLocal);
                }

                // Example: entries 1.0 and 2.0 in any order give 2.0's path, because only an entry
                // above the best version found so far replaces the result.
                Version latestVersion = new Version(0, 0);
                string returnValue = string.Empty;
                foreach (KeyValuePair<Version, Firmware> pair in FirmwaresLocal)
                {
                    if (pair.Key > latestVersion)
                    {
                        // The extractor runs only for the current best candidate, so the path
                        // always belongs to the returned version's entry.
                        returnValue = extractor(deviceType, pair);
                        latestVersion = pair.Key;
                    }
                }

                return returnValue;
            }
            else
            {
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
                // The caller must handle null here, while the chosen-version methods below return
                // an empty string in the same situation.
                return null;
            }
        }

        /// <summary>
        /// Get chosen FCU firmware file
        /// </summary>
        /// <param name="versionOfFirmware">version of firmware of firmware</param>
        /// <returns>chosen FCU firmware file</returns>
        public string FCUGetFirmwareFileForChosenFirmwareVersion(Version versionOfFirmware)
        {
            // Looks up the FCU image without the application for an exact version, re-parsing the
            // local catalogue into FCUfirmwaresLocal first.
            if (File.Exists(FCUfirmwareXmlLocalPath))
            {
                FCUfirmwaresLocal.Clear();
                XmlTextReader reader = new XmlTextReader(FCUfirmwareXmlLocalPath) { DtdProcessing = DtdProcessing.Prohibit };
                ParseXml(reader, FCUfirmwaresLocal);
                reader.Close();

                string returnValue = string.Empty;
                foreach (KeyValuePair<Version, Firmware> pair in FCUfirmwaresLocal)
                {
                    // Version equality compares every part, so 1.0 does not match 1.0.0, because
                    // the missing build number is -1 rather than 0. An unmatched version yields an
                    // empty string.
                    if (pair.Key == versionOfFirmware)
                    {
                        returnValue = pair.Value.FirmwareWithoutApplication;
                        break;
                    }
                }

                return returnValue;
            }
            else
            {
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
                // A missing catalogue starts the worker and yields an empty string, as for an
                // unknown version, so callers cannot tell the two apart by the result.
                return "";
            }
        }

        /// <summary>
        /// Get chosen FCU18 firmware file
        /// </summary>
        /// <param name="versionOfFirmware">version of firmware of firmware</param>
        /// <returns>chosen FCU18 firmware file</returns>
        public string FCU18GetFirmwareFileForChosenFirmwareVersion(Version versionOfFirmware)
        {
            // Same lookup as the FCU method but against the FCU18 catalogue, returning the FCU18
            // firmware path of the exact version.
            if (File.Exists(FCU18firmwareXmlLocalPath))
            {
                FCU18firmwaresLocal.Clear();
                XmlTextReader reader = new XmlTextReader(FCU18firmwareXmlLocalPath) { DtdProcessing = DtdProcessing.Prohibit };
                ParseXml(reader, FCU18firmwaresLocal);
                reader.Close();

                string returnValue = string.Empty;
                foreach (KeyValuePair<Version, Firmware> pair in FCU18firmwaresLocal)
                {
                    if (pair.Key == versionOfFirmware)
                    {
                        returnValue = pair.Value.FCU18firmware;
                        break;
                    }
                }

                return returnValue;
            }
            else
            {
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
                return "";
            }
        }

        /// <summary>
        /// Bundles one family's paths with references to its shared dictionaries, so the generic
        /// helpers fill the class fields directly rather than copies.
        /// </summary>
        class CheckFirmwareParameters
        {
            public string firmwaresOnlinePath;
            public string firmwaresLocalPath;
            /// <summary>
            /// Set only by the CheckAndDownload wrappers; the comparison wrappers leave it null
            /// because CheckIfThereIsNewFirmware never reads it.
            /// </summary>
            public string firmwareFolderLocalPath;
            public Dictionary<Version, Firmware> firmwaresOnline;
            public Dictionary<Version, Firmware> firmwaresLocal;
        }
    }


}
