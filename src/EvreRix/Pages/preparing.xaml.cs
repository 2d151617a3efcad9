/*
 * Shows a "preparing" screen while a background task finds installed modules, loads the module
 * list to offer, and then navigates onward. Page_Loaded sets the label, sizes the progress bar and
 * awaits LoadRemoteModules. The task writes its results into shared App and PublicConstants fields
 * (LocalModules, RemoteModules, RequiredSize, Build), which InstallFolderSelector and the install
 * page read later. When release modules are missing but RC modules exist, it switches the build to
 * release candidate before choosing the next page.
 */
using SharedSources;
using EvreRix.Helpers.Modules;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EvreRix.Pages
{
    public partial class Preparing : Page
    {
        public Preparing()
        {
            InitializeComponent();
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if(App.SignResponse ==null)
            {
                preparingLabel.Text = Localizer.Properties.Strings.TbPrepareCAM;
            }
            else
            {
                // The localized preparing text, followed by the signed-in dealer's name.
                preparingLabel.Text = Localizer.Properties.Strings.TbPrepareCAM + " " + Localizer.Properties.Strings.LabelFor + " " + App.SignResponse.name;
            }

            preparingLabel.Text = DistNameConverter.ConvertReservedName(preparingLabel.Text);
            pleaseWaitLabel.Text = Localizer.Properties.Strings.TbPleaseWait;

            // The bar matches the label's rendered width, with a floor of 150: a 120-wide label
            // gives a 150-wide bar, and a 300-wide label gives 300.
            progressBar.Width = EvreRix.Helpers.View.ElementSize.GetTextBlockRealWidth(preparingLabel);
            
            if(progressBar.Width < 150)
            {
                progressBar.Width = 150;
            }

            try
            {
                 // Awaited, so errors inside the background work reach this catch too.
                 await LoadRemoteModules();
	            
            }
            catch (Exception fe)
            {
                App.ExceptErrorDebug(fe);
                // Any failure while loading is reported to the user as the modules-not-found
                // message.
                App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgInstallModulesNotFound);
            }
        }

        public async Task LoadRemoteModules()
        {
            Task mainTask = Task.Factory.StartNew(() =>
            {
                // Local modules are read first, because the installed flag set just below depends
                // on them.
                App.LocalModules = LocalModulesManager.GetLocalModules(PublicConstants.MainRegistryKey);

                Logger.Log("Check for installed DornezoCAM", Logger.LogMessageLevel.Info);
                // Outside creation mode, finding any local module marks the product as installed;
                // quick install later turns that into an uninstall request.
                if (!App.CreationModeEnabled)
                {
                    if (App.LocalModules != null && App.LocalModules.Count > 0)
                    {
                        Logger.Log("DornezoCAM installed", Logger.LogMessageLevel.Info);
                        App.DornezoCAMInstalled = true;
                    }
                }

                if(App.CreationModeEnabled)
                {
                    // Creation mode loads the list including x64 variants, from a custom manifest
                    // when one was given and otherwise by Duid, then sizes it by total download
                    // bytes.
                    if (App.CustomManifestFile != null)
                    {
                        App.RemoteModules = RemoteModulesManager.LoadModulesWithX64(App.CustomManifestFile, PublicConstants.Build);
                    }
                    else
                    {
                        App.RemoteModules = RemoteModulesManager.GetRemoteModulesListWithX64(PublicConstants.Duid, PublicConstants.Build);
                    }

                    if (App.RemoteModules.Count > 0)
                    {
                        App.RequiredSize = RemoteModulesManager.GetTotalBytesToDownload(App.RemoteModules);
                    }
                } 
                else
                {
                    Logger.Log("Check for offline modules", Logger.LogMessageLevel.Info);

                    // A normal install fetches the remote list only when there is no offline
                    // package; with an offline package, this whole block is skipped.
                    if (!App.OfflineInstall)
                    {
                        Logger.Log("Offline modules not found, load remote modules", Logger.LogMessageLevel.Info);

                        if (App.CustomManifestFile != null)
                        {
                            App.RemoteModules = RemoteModulesManager.GetRemoteModulesListFromManifest(App.CustomManifestFile, PublicConstants.Build);
                        }
                        else
                        {
                            App.RemoteModules = RemoteModulesManager.GetRemoteModulesList(PublicConstants.Duid, PublicConstants.Build);
                        }

                   
                        // When the release list is null or empty but RC modules exist, the build
                        // type and install page switch to RC, and the selector recomputes its size
                        // from the RC list.
                        bool tNeedUseRC = false;
                        if ((App.RemoteModules == null) || (App.RemoteModules.Count == 0))
                        {
                            if ((App.RCModules != null) && (App.RCModules.Count > 0))
                            {
                                Logger.Log("Release modules not found. Force RC", Logger.LogMessageLevel.Info);
                                PublicConstants.Build = Builds.Types.Release_Cadidat;
                                MainWindow.InstallPage.InstallRCModules = true;
                                MainWindow.InstallFolderSelectorPage.RecalculateRequiredSize();

                                tNeedUseRC = true;
                            }
                        }

                        List<RemoteModule> tModulesList = App.RemoteModules;
                        if (tNeedUseRC)
                        {
                            tModulesList = App.RCModules;
                        }

                        // When the chosen list is null or empty, the modules-not-found error is
                        // shown (unless in silent mode) and the outcome is logged.
                        if ((tModulesList != null) && (tModulesList.Count > 0))
                        {
                            foreach (RemoteModule tModule in App.RemoteModules)
                            {
                                App.RequiredSize += tModule.Size;
                            }
                        }
                        else
                        {
                            if (!App.SilentMode)
                            {
                                App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgInstallModulesNotFound);
                            }
                            Logger.Log("Remote modules not found", Logger.LogMessageLevel.Info);
                        }
                    }
                }

                // With modules available and not in silent mode, quick install goes to the install
                // page if the disk has room, and otherwise to folder selection with an error.
                // Without quick install, folder selection is always shown. With no modules at all,
                // the not-found error is shown.
                if (App.OfflineInstall || App.RemoteModules.Count > 0 || App.RCModules.Count > 0)
                {
                    Logger.Log("Remote or Offline modules found", Logger.LogMessageLevel.Info);
                    if (!App.SilentMode)
                    {
                        //To show loading and information of connection with server
                        Thread.Sleep(4000);
                        if (MainWindow.QuickInstall)
                        {
                            // Quick install removes an existing installation automatically
                            // whenever one was detected earlier.
                            MainWindow.InstallPage.NeedUninstall = App.DornezoCAMInstalled;

                            if (!MainWindow.InstallFolderSelectorPage.CheckFreeSpace())
                            {
                                App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgNotHaveEnoughDiskSpace);
                                App.MainAppWindow.NavigateToPage(MainWindow.InstallFolderSelectorPage);
                            }
                            else
                            {
                                App.MainAppWindow.NavigateToPage(MainWindow.InstallPage);
                            }
                        }
                        else
                        {
                            App.MainAppWindow.NavigateToPage(MainWindow.InstallFolderSelectorPage);
                        }
                    }
                }
                else
                {
                    App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgInstallModulesNotFound);
                }
            });

            await mainTask;
        }
    }
}
