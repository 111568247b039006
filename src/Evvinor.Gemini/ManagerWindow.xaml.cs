/*
 * Runs the main window of a workstation file-backup client. It loads the workstation's
 * configuration from a server API and keeps every mapped folder in memory, keyed by path, with
 * each folder's files keyed by name. It shows those folders in grids, and a breadcrumb stack
 * drives navigation up and down the folder tree. Startup runs Loaded, then TryLoadConfig, then
 * LoadConfig on a worker thread, then BindConfig on the dispatcher; BindConfig fills the maps,
 * binds the root folders, schedules MappingSync, builds the backup schedules and checks folder
 * security. Timed executors then ping the server, map new subdirectories, recheck security,
 * refresh transfers and messages, and check the client version. Busy flags keep the timers and
 * user actions from overlapping, and Logoff disposes all of them and nulls the shared state before
 * shutting down.
 */
#region Namespaces

using Hardcodet.Wpf.TaskbarNotification;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Message = Evvinor.Gemini.Utility.Model.Message;
using Task = System.Threading.Tasks.Task;
using Evvinor.Globalization.Gemini.Basic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Delimon.Win32.IO;
using Evvinor.Gemini.Flyout;
using Evvinor.Gemini.Utility.Basic;
using Evvinor.Gemini.Utility.Config;
using Evvinor.Gemini.Utility.Extender;
using Evvinor.Gemini.Utility.Model;
using Evvinor.Model.Gemini.Basic;
using Evvinor.Model.Gemini.Enum;
using Evvinor.Model.Gemini.TransferObject;
using Evvinor.Utility.Basic;
using Evvinor.Utility.Web.Basic.Api;
using Evvinor.Utility.Security.Utility;
using WorkstationFolder = Evvinor.Model.Gemini.Basic.WorkstationFolderEntity;
using WorkstationFolderFile = Evvinor.Model.Gemini.Basic.WorkstationFolderFileEntity;

#endregion

namespace Evvinor.Gemini
{
	/// <summary>
	/// Lógica interna para ManagerWindow.xaml
	/// </summary>
	public partial class ManagerWindow : MetroWindow
	{
		#region Fields

		/// <summary>
		/// Built with a five-minute span; its Idle event opens the unlock dialog.
		/// </summary>
		private readonly IdleDetector _idleDetector;
		/// <summary>
		/// Holds one executor per backup frequency, each calling SyncFolders.
		/// InitializeFolderSynchronizers rebuilds the list, and ProcessFolderResult fires the first
		/// entry right away after a folder is mapped.
		/// </summary>
		private readonly IList<ScheduledExecutor> _folderSynchronizers = new List<ScheduledExecutor>();
		/// <summary>
		/// Captured in the constructor. Task continuations and API callbacks run off the UI thread,
		/// so they go through Invoke on it before touching grids or the folder maps.
		/// </summary>
		private Dispatcher _dispatcher;
		private DispatcherTimedExecutor _dteCheckVersion;
		private DispatcherTimedExecutor _dteTransfersSynchronizer;
		private DispatcherTimedExecutor _dteUserMessagesSynchronizer;
		private FileTransferManager _fileTransferManager;
		private FolderForm _folderForm;
		/// <summary>
		/// Each busy flag is set inside a try and cleared in its finally. SyncFolders will not
		/// start while a file or folder delete is running.
		/// </summary>
		private bool _isDeletingFile;
		private bool _isDeletingFolder;
		private bool _isDownloadingFolder;
		private bool _isEnsuringFolderSecurity;
		private bool _isLoadingFiles;
		private bool _isLoadingVersions;
		/// <summary>
		/// Stops a second unlock dialog from opening when idle, tray and lock button all call
		/// ShowLockWindow.
		/// </summary>
		private bool _isLocked;
		private bool _isSynchronizing;
		private bool _isSynchronizingMapping;
		/// <summary>
		/// Comes from the constructor; when true, Loaded hides the window to the tray straight
		/// away.
		/// </summary>
		private bool _shouldShowOnTray;
		/// <summary>
		/// Set by PrepareToShutDown. The per-file loops in SyncFolder, SyncFolders and
		/// DownloadFolder check it between files and stop early.
		/// </summary>
		private bool _shuttingDown;
		/// <summary>
		/// Path of the folder SyncFolders is working on, or null between folders. DeleteFolder
		/// reads it to refuse deleting an overlapping folder.
		/// </summary>
		private string _syncFolderPath;
		private DispatcherTimedExecutor _texFolderSecurity;
		private DispatcherTimedExecutor _texMappingSynchronizer;
		private DispatcherTimedExecutor _texPingExecutor;
		private DispatcherTimedExecutor _texUpdateTransientDetails;
		/// <summary>
		/// A one-shot buffer: UpdateTransientDetails loads it, applies it once no sync is running,
		/// and then clears it.
		/// </summary>
		private WorkstationTransientDetails _transientDetails;
		/// <summary>
		/// Key is the folder entity and value maps file name, ignoring case, to the file entity.
		/// The same dictionary instance is passed to FileTransferManager.Configure, so both sides
		/// see the same file cache. Folders with no files have no entry.
		/// </summary>
		private ConcurrentDictionary<WorkstationFolder, Dictionary<string, WorkstationFolderFile>> _dicFilesByFolder = new ConcurrentDictionary<WorkstationFolder, Dictionary<string, WorkstationFolderFile>>();
		/// <summary>
		/// Holds every mapped folder at every depth, keyed by its local path ignoring case. The
		/// parent of a folder is found through WorkstationFolderID_Mother, and a null value marks a
		/// root folder.
		/// </summary>
		private ConcurrentDictionary<string, WorkstationFolder> _dicFoldersByPath = new ConcurrentDictionary<string, WorkstationFolder>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Each enqueue schedules one dequeue 15 seconds later, so every message stays on screen
		/// for about that long. The queue is set to null in Logoff, which turns the enqueue methods
		/// into no-ops.
		/// </summary>
		private ConcurrentQueue<Message> _userMessages = new ConcurrentQueue<Message>();

		/// <summary>
		/// Holds the folders opened by double-click or Enter. The top entry is the folder whose
		/// children the grid shows, and an empty stack means the root level.
		/// </summary>
		private Stack<WorkstationFolder> _workstationBreadCrumb = new Stack<WorkstationFolder>();
		/// <summary>
		/// Built in BindConfig from the server's credentials, bucket and region;
		/// GetFolderServerPath reads its Bucket.
		/// </summary>
		private WorkstationConfig _workstationConfig;
		#endregion

		#region Properties

		internal WorkstationIdentification Identification { get; private set; }
		/// <summary>
		/// Set from the server in BindConfig. It stays zero until then, and zero makes
		/// IsWorkstationDefined false, which lets the window close instead of hiding to the tray.
		/// </summary>
		internal long WorkstationID { get; private set; }

		#endregion

		#region Events Handlers

		private void _grdFiles_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Delete)
			{
				DeleteFile(sender, e);
			}
		}

		/// <summary>
		/// LoadVersions only fetches when the versions grid is null, so clearing it here makes the
		/// next visit reload versions for the newly selected file.
		/// </summary>
		private void _grdFiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			_grdVersions.ItemsSource = null;
		}

		private void _grdFolders_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Delete)
			{
				DeleteFolder(sender, e);
			}
		}

		/// <summary>
		/// Finds the row that holds the clicked element, so double-clicks on the header or on empty
		/// grid space do nothing.
		/// </summary>
		private void _grdFolders_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var item = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject);

			if(item is DataGridRow)
			{
				ViewFolderChildren();
			}
		}

		/// <summary>
		/// Clearing the files grid makes LoadFiles rebuild it for the newly selected folder.
		/// </summary>
		private void _grdFolders_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			_grdFiles.ItemsSource = null;
		}

		/// <summary>
		/// Wired only when the ShowUserMessageDetails setting is true; messages with blank details
		/// show no dialog.
		/// </summary>
		private async void _grdUserMessages_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var details = (_grdUserMessages.SelectedItem as Message)?.Details;

			if(!string.IsNullOrWhiteSpace(details))
			{
				await this.ShowMessageAsync(TranslationManager.Generic.Get("Details"), details);
			}
		}

		private void _grdVersions_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Delete)
			{
				DeleteVersions(sender, e);
			}
		}

		private void _idleDetector_Idle(object sender, EventArgs e)
		{
			ShowLockWindow();
		}

		/// <summary>
		/// Restores a window that MinimizeToSystemTray hid.
		/// </summary>
		private void _tbiNotifications_TrayMouseDoubleClick(object sender, EventArgs e)
		{
			Visibility = System.Windows.Visibility.Visible;
			WindowState = WindowState.Maximized;
			BringIntoView();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The order matters here. Unhandled dispatcher exceptions are routed to HandleException
		/// before anything else runs. The API client is created with callbacks for error messages
		/// and login renewal. The timers are created last. The ping executor gets no interval here;
		/// BindConfig sets its schedule once the server supplies RequiredPingInterval.
		/// </summary>
		public ManagerWindow(bool shouldShowOnTray)
		{
			Identification = WorkstationInfo.GetIdentification();

			_shouldShowOnTray = shouldShowOnTray;
			_dispatcher = Dispatcher.CurrentDispatcher;
			_dispatcher.UnhandledException += OnDispatcherUnhandledException;

			WindowConfig.Configure(this);

			_apiClient = WindowConfig.GetApiClient(EnqueueErrorMessage, TryToRenewLogin);

			InitializeComponent();

			// A missing setting gives Convert.ToBoolean a null string, which yields false, so the
			// details handler stays unattached.
			if(Convert.ToBoolean(ConfigurationManager.AppSettings["ShowUserMessageDetails"]))
			{
				_grdUserMessages.MouseDoubleClick += _grdUserMessages_MouseDoubleClick;
			}

			Title = TranslationManager.Generic.Get("_productName");

			_fileTransferManager = new FileTransferManager();
			_idleDetector = new IdleDetector(TimeSpan.FromMinutes(5));

			_idleDetector.Idle += _idleDetector_Idle;
			_texPingExecutor = new DispatcherTimedExecutor(Ping);
			_texMappingSynchronizer = new DispatcherTimedExecutor(MappingSync, TimeSpan.FromMinutes(10));
			_texFolderSecurity = new DispatcherTimedExecutor(EnsureFolderSecurity, TimeSpan.FromMinutes(5));
			_texUpdateTransientDetails = new DispatcherTimedExecutor(UpdateTransientDetails, TimeSpan.FromMinutes(5));
			_dteTransfersSynchronizer = new DispatcherTimedExecutor(TransferSync, TimeSpan.FromSeconds(5));
			_dteCheckVersion = new DispatcherTimedExecutor(CheckVersion, TimeSpan.FromMinutes(1));
			_dteUserMessagesSynchronizer = new DispatcherTimedExecutor(UserMessagesSync, TimeSpan.FromSeconds(5));
		}

		/// <summary>
		/// Shows the message first, then runs the action on the thread pool without awaiting it. An
		/// action that touches the UI has to marshal itself back, as LoadConfig does through the
		/// dispatcher.
		/// </summary>
		internal void ExecuteAction(Action action, string message)
		{
			ShowBalloonTip(message);

			Task.Run(() =>
			{
				action();
			});
		}

		internal bool IsWorkstationDefined()
		{
			return WorkstationID > 0;
		}

		/// <summary>
		/// Posts the map request. On success, the returned folders are wrapped in a
		/// WorkstationFolderMapResult so that ProcessFolderResult takes its map branch on the UI
		/// thread. On failure nothing changes here.
		/// </summary>
		internal async void MapFolder(WorkstationFolderMapRequest request)
		{
			var postResponse = await _apiClient.Post<WorkstationFolderMapRequest, IList<WorkstationFolder>>(
				"Api/Gemini/WorkstationFolder/Map/",
				request);

			if(postResponse.Success)
			{
				_dispatcher.Invoke(new Action(() =>
				{
					ProcessFolderResult(new WorkstationFolderMapResult()
					{
						Folders = postResponse.Value,
					});
				}));
			}
		}

		/// <summary>
		/// On success, the edit result goes to ProcessFolderResult on the UI thread, where the
		/// cached folder and its subfolders are updated.
		/// </summary>
		internal async void UpdateFolder(WorkstationFolderEditRequest request)
		{
			var postResponse = await _apiClient.Put<WorkstationFolderEditRequest, WorkstationFolderEditResult>(
				"Api/Gemini/WorkstationFolder",
				request);

			if(postResponse.Success)
			{
				_dispatcher.Invoke(new Action(() =>
				{
					ProcessFolderResult(postResponse.Value);
				}));
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// With nothing selected, ShowFolderFlyout hands FolderForm a null folder entity.
		/// </summary>
		private void AddFolder(object sender, RoutedEventArgs e)
		{
			_grdFolders.UnselectAll();
			ShowFolderFlyout();
		}

		/// <summary>
		/// Applies a loaded workstation. It sets the ID and storage config, starts pinging, and
		/// hands the shared file cache to the transfer manager. It then fills the folder and file
		/// maps, binds the root folders, queues MappingSync for one second later, rebuilds the
		/// backup schedules and runs the security check. It runs on the dispatcher, called from
		/// LoadConfig.
		/// </summary>
		private void BindConfig(ApiRequestResponse<Workstation> response, Workstation responseData)
		{
			WorkstationID = responseData.ID;
			_workstationConfig = new WorkstationConfig(
				responseData.AWSCredentials,
				responseData.Bucket,
				responseData.AWSRegion);

			// The first ping goes out 5 seconds from now; after that the server's
			// RequiredPingInterval applies.
			_texPingExecutor.Change(TimeSpan.FromSeconds(5), responseData.RequiredPingInterval);
			_fileTransferManager.Configure(
				WorkstationID,
				_workstationConfig,
				_apiClient,
				_dicFilesByFolder,
				responseData.FilesAndExtensionsPermission);

			if(response?.Value?.Folders != null)
			{
				Dictionary<long, List<WorkstationFolderFileEntity>> dicByFolder = null;

				if(response?.Value?.Files != null)
				{
					// Groups files by folder ID so each folder's list can be found in one lookup
					// inside the folder loop below.
					dicByFolder = responseData.Files
						.GroupBy(ent => ent.WorkstationFolderID)
						.ToDictionary(
							group => group.Key,
							group => group.ToList());
				}

				foreach(var folder in responseData.Folders)
				{
					_dicFoldersByPath[folder.Path] = folder;

					if(dicByFolder != null && dicByFolder.TryGetValue(folder.ID, out var files))
					{
						// Names compare ignoring case, and the first file with a given name wins.
						// For example, "a.txt" and then "A.TXT" in the same folder leave only
						// "a.txt" cached.
						var dic = new Dictionary<string, WorkstationFolderFile>(StringComparer.OrdinalIgnoreCase);

						foreach(var file in files)
						{
							if(!dic.ContainsKey(file.Name))
							{
								dic[file.Name] = file;
							}
						}

						_dicFilesByFolder[folder] = dic;
					}
				}
			}

			BindFolders();

			// Runs on a pool thread after one second and marshals MappingSync back onto the
			// dispatcher, which owns the folder map and the mapping timer.
			Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(task =>
			{
				_dispatcher.Invoke(() =>
				{
					MappingSync();
				});
			});

            InitializeFolderSynchronizers(responseData.Frequencies);
            EnsureFolderSecurity();
            ShowBalloonTip(TranslationManager.Message.Get("ManagerWindow_Message021"));
        }

		private void BindFolders()
		{
			BindFolders(null);
		}

		/// <summary>
		/// A null or non-positive motherID shows the root folders and empties the breadcrumb,
		/// because a null long? compared with &gt; 0 is false. A positive ID shows that folder's
		/// direct children. After Logoff, when the folder map is null, the grid gets an empty
		/// collection.
		/// </summary>
		private async void BindFolders(long? motherID, bool allowBlank = true)
		{
			IEnumerable<WorkstationFolder> folders = null;

			if(_dicFoldersByPath != null)
			{
				if(motherID > 0)
				{
					folders = _dicFoldersByPath.Values.Where(ent => ent.WorkstationFolderID_Mother == motherID);

					// With allowBlank false, opening a folder that has no children shows a warning
					// and keeps the current view; the folder ViewFolderChildren pushed onto the
					// breadcrumb is popped again.
					if(!folders.Any() && !allowBlank)
					{
						_workstationBreadCrumb.Pop();

						await this.ShowMessageAsync(
							TranslationManager.Generic.Get("Warning"),
							TranslationManager.Message.Get("ManagerWindow_Message022"));

						return;
					}
				}
				else
				{
					folders = _dicFoldersByPath.Values.Where(ent => ent.WorkstationFolderID_Mother == null);
					_workstationBreadCrumb.Clear();
				}
			}

			_grdFolders.ItemsSource = folders != null
				? new ObservableCollection<WorkstationFolder>(folders)
				: new ObservableCollection<WorkstationFolder>();
		}

		/// <summary>
		/// Runs each minute from its executor and checks the version silently.
		/// </summary>
		private async void CheckVersion()
		{
			var checkVersionResult = await VersionHelper.Check(_apiClient, silent: true);

			// An outdated client shuts down (closing would only hide it in the tray), so the watchdog
			// can update it.
			if(checkVersionResult == CheckVersionResult.Outdated)
			{
				PrepareToShutDown();

				Application.Current.Shutdown();
			}
		}

		private void ClearFolders()
		{
			_grdFolders.ItemsSource = null;
		}

		/// <summary>
		/// Asks for confirmation, then refuses the whole delete if any selected enabled file still
		/// exists on disk in the selected folder. Only the server deletion is requested; no local
		/// file is touched. While it runs, _isDeletingFile keeps SyncFolders from starting.
		/// </summary>
		private async void DeleteFile(object sender, RoutedEventArgs e)
		{
			var selectedFiles = _grdFiles.SelectedItems.OfType<FileData>().ToList();

			if(selectedFiles.Count == 0)
			{
				await this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message002"));

				return;
			}

			var result = await DialogManager.ShowMessageAsync(
				this,
				TranslationManager.Generic.Get("Warning"),
				TranslationManager.Generic.Get("ConfirmDelete"),
				MessageDialogStyle.AffirmativeAndNegative,
				new MetroDialogSettings()
				{
					DefaultButtonFocus = MessageDialogResult.Affirmative,
					AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
					NegativeButtonText = TranslationManager.Generic.Get("No"),
				});

			if(result != MessageDialogResult.Affirmative)
			{
				return;
			}

			try
			{
				_isDeletingFile = true;

				var folderEntity = GetSelectedFolderEntity();

				foreach(var selectedFile in selectedFiles)
				{
					// Disabled files skip the disk check and can be deleted even while still
					// present locally.
					if(selectedFile.Enabled)
					{
						var filePath = Path.Combine(folderEntity.Path, selectedFile.Name);

						if(File.Exists(filePath))
						{
							await this.ShowMessageAsync(
								TranslationManager.Generic.Get("Warning"),
								string.Format(TranslationManager.Message.Get("ManagerWindow_Message012"), filePath));

							return;
						}
					}
				}

				var request = new DeleteFilesRequest()
				{
					WorkstationID = WorkstationID,
					Files = selectedFiles.Select(fda => fda.ID).ToList(),
				};

				var deleted = await _apiClient.Put<DeleteFilesRequest>("Api/Gemini/WorkstationFolderFile/Delete", request);

				// Removes the names from the shared file cache and from the grid's list so the UI
				// matches the server without reloading.
				if(deleted)
				{
					_dicFilesByFolder.TryGetValue(folderEntity, out var dicFilesByName);
					var files = _grdFiles.ItemsSource as List<FileData>;

					foreach(var selectedFile in selectedFiles)
					{
						dicFilesByName?.Remove(selectedFile.Name);
						files?.Remove(selectedFile);
					}

					// Resetting the source makes the grid re-read the edited list. An emptied list
					// leaves the source null, so the next LoadFiles rebuilds from the cache.
					_grdFiles.ItemsSource = null;

					if(!files.IsNullOrEmpty())
					{
						_grdFiles.ItemsSource = files;
					}
				}
			}
			finally
			{
				_isDeletingFile = false;
			}
		}

		/// <summary>
		/// Checks three things in order: a folder is selected, it does not overlap a folder being
		/// synced, and, if it is a subfolder, it no longer exists on disk. Only then does it ask
		/// for confirmation and delete on the server.
		/// </summary>
		private async void DeleteFolder(object sender, RoutedEventArgs e)
		{
			try
			{
				_isDeletingFolder = true;

				var folderEntity = GetSelectedFolderEntity();

				if(folderEntity == null)
				{
					await this.ShowMessageAsync(
						TranslationManager.Generic.Get("Warning"),
						TranslationManager.Message.Get("ManagerWindow_Message001"));

					return;
				}
				else
				{
					if(folderEntity.Enabled && _isSynchronizing && !string.IsNullOrEmpty(_syncFolderPath))
					{
						// Overlap is a plain substring test in either direction. Folder C:\Data
						// with sync path C:\Data\Docs is refused, and so is the reverse.
						if(folderEntity.Path.Contains(_syncFolderPath) || _syncFolderPath.Contains(folderEntity.Path))
						{
							await this.ShowMessageAsync(
								TranslationManager.Generic.Get("Warning"),
								TranslationManager.Message.Get("ManagerWindow_Message008"));

							return;
						}
					}
				}

				// A root folder (no mother) can be deleted while its directory exists; a subfolder
				// can only be deleted once its directory is gone.
				if(folderEntity.WorkstationFolderID_Mother.HasValue &&
					Directory.Exists(folderEntity.Path))
				{
					await this.ShowMessageAsync(
						TranslationManager.Generic.Get("Warning"),
						TranslationManager.Message.Get("ManagerWindow_Message004"));

					return;
				}

				var result = await DialogManager.ShowMessageAsync(
					this,
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Generic.Get("ConfirmDelete"),
					MessageDialogStyle.AffirmativeAndNegative,
					new MetroDialogSettings()
					{
						DefaultButtonFocus = MessageDialogResult.Affirmative,
						AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
						NegativeButtonText = TranslationManager.Generic.Get("No"),
					});

				if(result == MessageDialogResult.Affirmative)
				{
					var deleted = await _apiClient.Delete("Api/Gemini/WorkstationFolder/", folderEntity.ID);

					if(deleted)
					{
						// Removes the folder and all its descendants from the caches;
						// RefreshFolders then rebinds and steps up if the current level became
						// empty.
						UnbindWorkstationFolder(folderEntity);
						RefreshFolders();
					}
				}
			}
			finally
			{
				_isDeletingFolder = false;
			}
		}

		/// <summary>
		/// ValidateDeleteVersions checks the rules and gets confirmation. On success the deleted
		/// versions are removed from the bound list; if the server refuses, the list is reloaded
		/// from the server instead.
		/// </summary>
		private async void DeleteVersions(object sender, RoutedEventArgs e)
		{
			var versions = _grdVersions.ItemsSource as IList<FileVersion>;
			var selectedVersions = _grdVersions.SelectedItems.OfType<FileVersion>().ToList();

			if(!await ValidateDeleteVersions(versions, selectedVersions))
			{
				return;
			}

			var request = new DeleteFileVersionsRequest()
			{
				WorkstationID = WorkstationID,
				Versions = selectedVersions.Select(fda => fda.ID).ToList(),
			};

			var deleted = await _apiClient.Put<DeleteFileVersionsRequest>("Api/Gemini/WorkstationFolderFileVersion/Delete", request);

			if(deleted)
			{
				foreach(var selectedVersion in selectedVersions)
				{
					versions.Remove(selectedVersion);
				}

				// Removing items from a plain list raises no change notification, so the default
				// view is refreshed by hand.
				CollectionViewSource.GetDefaultView(_grdVersions.ItemsSource).Refresh();
			}
			else
			{
				LoadVersions(true);
			}
		}

		/// <summary>
		/// Removes the oldest message; the null check keeps timers that fire after Logoff from
		/// failing.
		/// </summary>
		private void DequeueUserMessage()
		{
			_userMessages?.TryDequeue(out var message);
		}

		/// <summary>
		/// Disposing stops each schedule before the list is cleared, so a rebuild does not leave
		/// old schedules running.
		/// </summary>
		private void DisposeFolderSynchronizers()
		{
			foreach(var scheduledExecutor in _folderSynchronizers)
			{
				scheduledExecutor?.Dispose();
			}

			_folderSynchronizers.Clear();
		}

		/// <summary>
		/// Allows only one folder download at a time. The answer to the subfolder question only
		/// picks whether subfolders are included; "No" still downloads the folder itself. The start
		/// message is queued before the download and the end message in the finally, so it appears
		/// even after a failure.
		/// </summary>
		private async void DownloadFolder(object sender, RoutedEventArgs e)
		{
			if(_isDownloadingFolder)
			{
				await this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message014"));

				return;
			}

			var folder = GetSelectedFolderEntity();

			if(folder == null)
			{
				await this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message001"));

				return;
			}

			var dialogResult = System.Windows.Forms.DialogResult.None;
			string selectedPath;

			using(var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
			{
				// Wrapping this window's HWND makes the WinForms folder dialog modal to this WPF
				// window.
				var handle = (PresentationSource.FromVisual(this) as HwndSource).Handle;

				dialogResult = folderBrowserDialog.ShowDialog(new WindowWrapper(handle));
				selectedPath = folderBrowserDialog.SelectedPath;
			}

			if(dialogResult == System.Windows.Forms.DialogResult.OK)
			{
				var result = await DialogManager.ShowMessageAsync(
					this,
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message017"),
					MessageDialogStyle.AffirmativeAndNegative,
					new MetroDialogSettings()
					{
						DefaultButtonFocus = MessageDialogResult.Affirmative,
						AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
						NegativeButtonText = TranslationManager.Generic.Get("No"),
					});

				try
				{
					EnqueueUserMessage(string.Format(TranslationManager.Message.Get("ManagerWindow_Message018"), folder.Path));
					_isDownloadingFolder = true;

					await DownloadFolder(folder, selectedPath, result == MessageDialogResult.Affirmative);
				}
				finally
				{
					EnqueueUserMessage(string.Format(TranslationManager.Message.Get("ManagerWindow_Message019"), folder.Path));
					_isDownloadingFolder = false;

				}
			}
		}

		/// <summary>
		/// Fetches the file list for the folder's download, downloads smallest files first, then
		/// recurses into subfolders if asked. Each recursion fetches its own list. The check on
		/// _shuttingDown stops it between files and before going into subfolders.
		/// </summary>
		private async Task DownloadFolder(WorkstationFolder folder, string downloadPath, bool downloadSubFolders)
		{
			var result = await _apiClient.Get<IList<FileVersionDownload>>(
				$"Api/Gemini/WorkstationFolder/Download/{folder.ID}",
				null,
				true);

			if(result.Success)
			{
				var fileVersions = result.Value;

				foreach(var fileVersionDetails in fileVersions.OrderBy(fvd => fvd.Size).ToList())
				{
					if(_shuttingDown)
					{
						break;
					}

					var extension = Path.GetExtension(fileVersionDetails.Name);
					var folderServerPath = GetFolderServerPath(folder);
					// The stored object is named by version ID plus the original extension.
					// Version 42 of "report.pdf" is fetched as "42.pdf" and saved as "report.pdf".
					var fileName = $"{fileVersionDetails.VersionID}{extension}";
					var downloadFilePath = Path.Combine(downloadPath, fileVersionDetails.Name);

					// Skips any name that resolves outside the chosen folder, such as "..\x.txt".
					if(!IsInsideFolder(downloadPath, downloadFilePath))
					{
						continue;
					}

					await _fileTransferManager.Downloadfile(
						folderServerPath,
						fileName,
						fileVersionDetails.Size,
						downloadFilePath,
						EnqueueUserMessage,
						EnqueueErrorMessage);
				}

				if(!_shuttingDown && downloadSubFolders)
				{
					var folders = _dicFoldersByPath.Values.Where(ent => ent.WorkstationFolderID_Mother == folder.ID);

					foreach(var subFolder in folders)
					{
						// A subfolder lands under the last segment of its local path:
						// D:\Work\Reports becomes <downloadPath>\Reports.
						var subFolderPath = Path.Combine(downloadPath, new DirectoryInfo(subFolder.Path).Name);

						if(!IsInsideFolder(downloadPath, subFolderPath))
						{
							continue;
						}

						await DownloadFolder(subFolder, subFolderPath, downloadSubFolders);
					}
				}
			}
		}

		/// <summary>
		/// Normalizes the base and ends it with exactly one separator before the prefix test.
		/// "C:\Data" becomes "C:\Data\", so "C:\Data2\x" does not count as inside. The folder
		/// itself does not count as inside either, since "C:\Data" lacks the trailing separator.
		/// </summary>
		private static bool IsInsideFolder(string folderPath, string targetPath)
		{
			var basePath = System.IO.Path.GetFullPath(folderPath)
				.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
				+ System.IO.Path.DirectorySeparatorChar;

			return System.IO.Path.GetFullPath(targetPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Saves the selected version under a name the user picks, with the file dialog filtered to
		/// the file's own extension. The download runs on the thread pool and is not awaited;
		/// progress and errors reach the user through the message queue.
		/// </summary>
		private void DownloadVersion(object sender, RoutedEventArgs e)
		{
			var fileData = _grdFiles.SelectedItem as FileData;
			var fileVersion = _grdVersions.SelectedItem as FileVersion;

			if(fileVersion == null)
			{
				this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message003"));

				return;
			}

			var extension = Path.GetExtension(fileData.Name);
			var dialog = new SaveFileDialog()
			{
				CheckFileExists = false,
				FileName = Path.GetFileNameWithoutExtension(fileData.Name),
				Filter = $"(*{extension})|*{extension}",
			};

			if(dialog.ShowDialog() == true)
			{
				var folder = GetSelectedFolderEntity();

				if(folder != null)
				{
					var folderServerPath = GetFolderServerPath(folder);
					// As in the folder download, the stored object name is the version ID plus the
					// extension.
					var fileName = $"{fileVersion.ID}{extension}";

					Task.Run(() =>
					{
						return _fileTransferManager?.Downloadfile(
							folderServerPath,
							fileName,
							fileVersion.Size,
							dialog.FileName,
							EnqueueUserMessage,
							EnqueueErrorMessage);
					});
				}
			}
		}

		/// <summary>
		/// Finds the cached file entity by name in the selected folder. If either lookup misses, no
		/// flyout opens.
		/// </summary>
		private async void EditFile(object sender, RoutedEventArgs e)
		{
			var fileData = _grdFiles.SelectedItem as FileData;

			if(fileData == null)
			{
				await this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message002"));

				return;
			}

			var folderEntity = GetSelectedFolderEntity();

			if(_dicFilesByFolder.TryGetValue(folderEntity, out var dicFilesByName))
			{
				if(dicFilesByName.TryGetValue(fileData.Name, out var fileEntity))
				{
					ShowFileFlyout(fileData, fileEntity);
				}
			}
		}

		private async void EditFolder(object sender, RoutedEventArgs e)
		{
			var folderEntity = GetSelectedFolderEntity();

			if(folderEntity == null)
			{
				await this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message001"));

				return;
			}
			else
			{
				ShowFolderFlyout();
			}
		}

		private void EditWorkstation(object sender, RoutedEventArgs e)
		{
			ShowWorkstationFlyout();
		}

		/// <summary>
		/// Shows the error in the message grid, then reports it to the server from a pool thread.
		/// Any failure while reporting is swallowed so that error reporting cannot raise a new
		/// error loop.
		/// </summary>
		private void EnqueueErrorMessage(string message, string details)
		{
			if(_userMessages == null)
			{
				return;
			}

			EnqueueUserMessage(message, details);

			Task.Run(async () =>
			{
				try
				{
					var entity = new WorkstationErrorEntity()
					{
						WorkstationID = WorkstationID,
						Message = message,
						Details = details,
					};
					await _apiClient.Post("Api/Gemini/WorkstationError", entity, null, true, false);
				}
				catch
				{
				}
			});
		}

		/// <summary>
		/// Defaults to no details. The delayed dequeue runs on the dispatcher.
		/// </summary>
		private void EnqueueUserMessage(string message, string details = null)
		{
			if(_userMessages == null)
			{
				return;
			}

			_userMessages.Enqueue(new Message()
			{
				Title = message,
				Details = details,
			});

			Task.Delay(TimeSpan.FromSeconds(15)).ContinueWith(task =>
			{
				_dispatcher.Invoke(() =>
				{
					DequeueUserMessage();
				});
			});
		}

		/// <summary>
		/// Each enabled folder that exists on disk must hold a marker file containing its
		/// PublicIdentifier. A missing marker is created hidden; a present marker with other
		/// content marks the folder unsafe. Any unsafe folder sets the message that stops every
		/// SyncFolders run. The server is then told which IDs are unsafe, and an empty list means
		/// none.
		/// </summary>
		private async void EnsureFolderSecurity()
		{
			if(_isEnsuringFolderSecurity || _dicFoldersByPath.IsNullOrEmpty())
			{
				return;
			}

			try
			{
				_isEnsuringFolderSecurity = true;

				// The timer is stopped for the run and restarted five minutes after it ends, in
				// the finally, so slow runs cannot overlap.
				_texFolderSecurity.Stop();

				var unsafeFolderIDs = new List<long>();
				var unsafeFolders = new List<WorkstationFolderEntity>(100);
				var wasChanged = false;

				foreach(var folder in _dicFoldersByPath.Values)
				{
					if(folder.Enabled && Directory.Exists(folder.Path))
					{
						var filePath = WorkstationSecurity.GetFilePath(folder);

						if(File.Exists(filePath))
						{
							var safe = folder.Safe;

							// Unsafe here means the marker content differs from the identifier; a
							// folder whose marker was just created keeps its previous Safe value.
							folder.Safe = File.ReadAllText(filePath) == folder.PublicIdentifier;

							if(!folder.Safe)
							{
								unsafeFolderIDs.Add(folder.ID);

								// The grid list is capped at its initial capacity of 100 entries,
								// while the count in the message covers every unsafe folder.
								if(unsafeFolders.Count < unsafeFolders.Capacity)
								{
									unsafeFolders.Add(folder);
								}
							}

							if(folder.Safe != safe)
							{
								wasChanged = true;
							}
						}
						else
						{
							File.WriteAllText(filePath, folder.PublicIdentifier);

							var fileInfo = new FileInfo(filePath);

							fileInfo.Attributes |= FileAttributes.Hidden;
						}
					}
				}

				_grdUnsafeFolders.ItemsSource = unsafeFolders;

				if(unsafeFolderIDs.IsNullOrEmpty())
				{
					_workstationUnsafeMessage = null;
				}
				else
				{
					_workstationUnsafeMessage = string.Format(
						TranslationManager.Message.Get("ManagerWindow_Message023"),
						unsafeFolderIDs.Count);
				}

				// Rebinds the current level only when some folder's Safe value flipped.
				if(wasChanged)
				{
					RefreshCurrentFolderView();
				}

				var request = new ToggleWorkstationSecurityRequest()
				{
					ID = WorkstationID,
					UnsafeFolderIds = unsafeFolderIDs,
				};

				await _apiClient.Post("Api/Gemini/Workstation/IsSafe", request);
			}
			finally
			{
				_isEnsuringFolderSecurity = false;
				_texFolderSecurity.Change(TimeSpan.FromMinutes(5));
			}
		}

		/// <summary>
		/// Walks the folder tree depth-first from root key 0, mapping new subdirectories of every
		/// known folder that still exists on disk. The path table is built once per MappingSync
		/// run. Folders added during this walk are therefore not visited until the next run.
		/// </summary>
		private async Task EnsureMapping(long motherID, Dictionary<long, HashSet<string>> dicPathsByMother)
		{
			if(!dicPathsByMother.TryGetValue(motherID, out var paths))
			{
				return;
			}

			foreach(var path in paths)
			{
				if(Directory.Exists(path))
				{
					var directoryInfo = new DirectoryInfo(path);

					if(_dicFoldersByPath.TryGetValue(path, out var folderEntity))
					{
						await EnsureMapping(folderEntity, directoryInfo, dicPathsByMother);
						await EnsureMapping(folderEntity.ID, dicPathsByMother);
					}
				}
			}
		}

		/// <summary>
		/// Lists the directory's subdirectories, drops those already known under this folder, and
		/// keeps each remaining one only if its Traverse() returns true. The survivors go to the
		/// server, and the returned entities are merged into the folder map. Nothing is rebound to
		/// the grid here.
		/// </summary>
		private async Task EnsureMapping(WorkstationFolder folderEntity,
			DirectoryInfo diretoryInfo,
			Dictionary<long, HashSet<string>> dicPathsByMother)
		{
			var directories = GetDirectories(diretoryInfo);

			if(directories.IsNullOrEmpty())
			{
				return;
			}

			if(dicPathsByMother.TryGetValue(folderEntity.ID, out var paths))
			{
				directories = directories.Except(paths).ToArray();
			}

			if(directories.IsNullOrEmpty())
			{
				return;
			}

			var request = new WorkstationFolderMappingUpdateRequest()
			{
				ID = folderEntity.ID,
				Childen = new List<Evvinor.Model.Gemini.TransferObject.WorkstationFolder>(directories.Length),
			};

			foreach(var directory in directories)
			{
				var folder = new Evvinor.Model.Gemini.TransferObject.WorkstationFolder()
				{
					Path = directory,
				};

				if(folder.Traverse())
				{
					request.Childen.Add(folder);
				}
			}

			if(request.Childen.IsNullOrEmpty())
			{
				return;
			}

			var response = await _apiClient.Put<WorkstationFolderMappingUpdateRequest, IList<WorkstationFolder>>(
				"Api/Gemini/WorkstationFolder/UpdateMapping/",
				request,
				null,
				true);

			if(!response.Success || response.Value.IsNullOrEmpty())
			{
				return;
			}

			UpdatefoldersByPath(response.Value);
		}

		/// <summary>
		/// Reports a listing failure and returns an empty array, so one unreadable directory does
		/// not stop the mapping walk.
		/// </summary>
		private string[] GetDirectories(DirectoryInfo diretoryInfo)
		{
			try
			{
				return diretoryInfo.GetSafeDirectories();
			}
			catch(Exception ex)
			{
				EnqueueErrorMessage(ex.Message, ex.ToString());
			}

			return new string[0];

		}

		/// <summary>
		/// Builds "&lt;bucket&gt;/&lt;ServerFolder&gt;", the remote prefix used for uploads and
		/// downloads.
		/// </summary>
		private string GetFolderServerPath(WorkstationFolder folderEntity)
		{
			return _workstationConfig.Bucket + "/" + folderEntity.ServerFolder;
		}

		/// <summary>
		/// Each frequency type expects its own parts: Hourly needs Minute, Daily adds Hour, Weekly
		/// adds DayOfWeek, Monthly adds Day. A null part makes .Value throw. A null frequency, a
		/// null Type or an unlisted type falls back to a minutely schedule.
		/// </summary>
		private Scheduler GetScheduler(BackupFrequencyEntity frequency)
		{
			if(frequency?.Type != null)
			{
				switch(frequency.Type)
				{
					case BackupFrequencyType.Hourly: return Scheduler.Hourly(frequency.Minute.Value);
					case BackupFrequencyType.Daily: return Scheduler.Daily(frequency.Hour.Value, frequency.Minute.Value);
					case BackupFrequencyType.Weekly: return Scheduler.Weekly(frequency.DayOfWeek.Value, frequency.Hour.Value, frequency.Minute.Value);
					case BackupFrequencyType.Monthly: return Scheduler.Monthly(frequency.Day.Value, frequency.Hour.Value, frequency.Minute.Value);
				}
			}

			return Scheduler.Minutely();
		}

		private WorkstationFolder GetSelectedFolderEntity()
		{
			return _grdFolders.SelectedItem as WorkstationFolder;
		}

		/// <summary>
		/// Exceptions raised while reporting are swallowed, because this also serves the
		/// dispatcher's unhandled-exception hook.
		/// </summary>
		private void HandleException(Exception exception)
		{
			try
			{
				EnqueueErrorMessage(exception.Message, exception.ToString());
			}
			catch
			{
			}
		}

		/// <summary>
		/// Existing schedules are disposed first so a reload never doubles them. With no
		/// frequencies, one minutely schedule is created.
		/// </summary>
		private void InitializeFolderSynchronizers(IList<BackupFrequencyEntity> frequencies)
		{
			DisposeFolderSynchronizers();

			if(frequencies.IsNullOrEmpty())
			{
				_folderSynchronizers.Add(new ScheduledExecutor(SyncFolders, Scheduler.Minutely()));
			}
			else
			{
				foreach(var frequency in frequencies)
				{
					_folderSynchronizers.Add(new ScheduledExecutor(SyncFolders, GetScheduler(frequency)));
				}
			}
		}

		/// <summary>
		/// Runs on a pool thread through ExecuteAction and applies the result on the dispatcher. A
		/// workstation with no positive ID opens the workstation flyout instead. A failed request
		/// changes nothing.
		/// </summary>
		private async void LoadConfig()
		{
			var postResponse = await _apiClient.Post<WorkstationIdentification, Workstation>("Api/Gemini/Workstation/Load", Identification);

			if(postResponse.Success)
			{
				_dispatcher.Invoke(() =>
				{
					var workstation = postResponse.Value;

					if(workstation?.ID > 0)
					{
						BindConfig(postResponse, workstation);
					}
					else
					{
						this.ShowWorkstationFlyout();
						return;
					}
				});
			}
		}

		/// <summary>
		/// Builds the file grid from the in-memory cache, not from the server, and only when the
		/// grid is empty. An empty folder leaves the grid null, so focusing the tab again retries.
		/// </summary>
		private async void LoadFiles()
		{
			var folderEntity = GetSelectedFolderEntity();

			if(folderEntity == null)
			{
				_timFolders.Focus();

				await this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message001"));

				return;
			}

			if(_grdFiles.ItemsSource == null && !_isLoadingFiles)
			{
				_isLoadingFiles = true;

				try
				{
					var files = new List<FileData>();

					if(_dicFilesByFolder.TryGetValue(folderEntity, out var dicFilesByName))
					{
						foreach(var entry in dicFilesByName)
						{
							files.Add(new FileData()
							{
								ID = entry.Value.ID,
								Name = entry.Key,
								Enabled = entry.Value.Enabled,
							});
						}
					}

					_grdFiles.ItemsSource = files.Count > 0 ? files : null;
				}
				finally { _isLoadingFiles = false; }
			}
		}

		/// <summary>
		/// Fetches versions from the server only when the grid is empty. The flag stops a second
		/// fetch if the tab regains focus while the request is pending. A failed request leaves the
		/// grid null.
		/// </summary>
		private async void LoadVersions(bool clear = false)
		{
			if(clear)
			{
				_grdVersions.ItemsSource = null;
			}

			var folderEntity = GetSelectedFolderEntity();
			var fileData = _grdFiles.SelectedItem as FileData;

			if(fileData == null)
			{
				if(folderEntity == null)
				{
					_timFolders.Focus();
				}
				else
				{
					_timFiles.Focus();
				}

				await this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Message.Get("ManagerWindow_Message002"));

				return;
			}

			if(_grdVersions.ItemsSource == null && !_isLoadingVersions)
			{
				_isLoadingVersions = true;

				var response = await _apiClient.Get<List<WorkstationFolderFileVersionEntity>>(
					$"Api/Gemini/WorkstationFolderFileVersion/GetSynchronized/{fileData.ID}");

				IList<FileVersion> versions = null;

				if(response.Success)
				{
					versions = new List<FileVersion>();

					foreach(var version in response.Value)
					{
						versions.Add(new FileVersion()
						{
							ID = version.ID,
							Date = version.Timestamp,
							Size = version.Size,
						});
					}
				}

				// Newest first, which ValidateDeleteVersions relies on to protect the version at
				// index 0.
				_grdVersions.ItemsSource = versions == null ? versions : versions.OrderByDescending(fvn => fvn.Date).ToList();
				_isLoadingVersions = false;
			}
		}

		private void LockWorkstation(object sender, RoutedEventArgs e)
		{
			ShowLockWindow();
		}

		/// <summary>
		/// PrepareToShutDown runs first so sync and download loops stop and the tray icon goes
		/// away. The current login token is then cleared and TryDelete is called. Every executor is
		/// disposed, and the shared fields are nulled so null-checked methods become no-ops before
		/// the app shuts down.
		/// </summary>
		private void Logoff()
		{
			PrepareToShutDown();

			LoginTokenHelper.CurrentToken = null;
			LoginTokenHelper.TryDelete();

			_texPingExecutor?.Dispose();
			_texPingExecutor = null;

			DisposeFolderSynchronizers();

			_texMappingSynchronizer?.Dispose();
			_texMappingSynchronizer = null;

			_texUpdateTransientDetails?.Dispose();
			_texUpdateTransientDetails = null;

			_dteCheckVersion?.Dispose();
			_dteCheckVersion = null;

			_dteTransfersSynchronizer?.Dispose();
			_dteTransfersSynchronizer = null;

			_dteUserMessagesSynchronizer?.Dispose();
			_dteUserMessagesSynchronizer = null;

			_fileTransferManager?.Dispose();
			_fileTransferManager = null;

			_apiClient = null;
			_workstationConfig = null;

			_userMessages = null;

			_dicFoldersByPath = null;
			_dicFilesByFolder = null;

			WindowConfig.CloseAnyMessageOrProgressDiaglog();
			Application.Current.Shutdown();
		}

		private async void LogOff(object sender, RoutedEventArgs e)
		{
			var result = await DialogManager.ShowMessageAsync(
				this,
				TranslationManager.Generic.Get("Warning"),
				TranslationManager.Message.Get("ManagerWindow_Message010"),
				MessageDialogStyle.AffirmativeAndNegative,
				new MetroDialogSettings()
				{
					DefaultButtonFocus = MessageDialogResult.Affirmative,
					AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
					NegativeButtonText = TranslationManager.Generic.Get("No"),
				});

			if(result == MessageDialogResult.Affirmative)
			{
				Logoff();
			}
		}

		/// <summary>
		/// Once a workstation is defined, closing only hides the window to the tray behind the lock
		/// dialog; before that the window really closes.
		/// </summary>
		private void ManagerWindow_Closing(object sender, CancelEventArgs e)
		{
			if(!IsWorkstationDefined())
			{
				return;
			}

			e.Cancel = true;

			MinimizeToSystemTray();
			ShowBalloonTip(TranslationManager.Message.Get("ManagerWindow_Message009"));
		}

		private void ManagerWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if(_shouldShowOnTray)
			{
				MinimizeToSystemTray();
				ShowBalloonTip(TranslationManager.Message.Get("ManagerWindow_Message009"));
			}

			TryLoadConfig();
		}

		/// <summary>
		/// Applies only on the folders tab with no flyout open, so typing in a form does not
		/// navigate. Backspace goes up a level and Enter opens the selected folder.
		/// </summary>
		private void ManagerWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if(_tbcViews.SelectedItem == _timFolders && _fclFlyouts.Items.Count == 0)
			{
				if(e.Key == Key.Back)
				{
					ViewParentFolder(null, null);
				}
				else if(e.Key == Key.Return)
				{
					ViewFolderChildren();
				}
			}
		}

		/// <summary>
		/// Groups the known paths by mother ID, with root folders grouped under 0, then starts the
		/// walk at 0. It also runs once, one second after BindConfig. Failures are reported, and
		/// the timer restarts ten minutes after the run ends.
		/// </summary>
		private async void MappingSync()
		{
			if(_isSynchronizingMapping)
			{
				return;
			}

			try
			{
				_isSynchronizingMapping = true;
				_texMappingSynchronizer.Stop();

				// Paths in each group compare ignoring case under the current culture.
				var dicPathsByMother = _dicFoldersByPath.Values?.GroupBy(ent => ent.WorkstationFolderID_Mother.GetValueOrDefault())
					.ToDictionary(
						group => group.Key,
						group => new HashSet<string>(group.Select(ent => ent.Path), StringComparer.CurrentCultureIgnoreCase));

				await EnsureMapping(0, dicPathsByMother);
			}
			catch(Exception ex)
			{
				HandleException(ex);
			}
			finally
			{
				_isSynchronizingMapping = false;
				_texMappingSynchronizer.Change(TimeSpan.FromMinutes(10));
			}
		}

		/// <summary>
		/// Hiding the window also raises the unlock dialog, so bringing it back from the tray
		/// requires the password.
		/// </summary>
		private void MinimizeToSystemTray()
		{
			Visibility = System.Windows.Visibility.Hidden;

			ShowLockWindow();
		}

		/// <summary>
		/// Marking the exception handled keeps the UI thread alive; the error appears in the
		/// message grid and is reported to the server.
		/// </summary>
		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			try
			{
				e.Handled = true;
				HandleException(e.Exception);
			}
			catch { }
		}

		/// <summary>
		/// Runs on the interval set in BindConfig, posting in the background.
		/// </summary>
		private async void Ping()
		{
			await _apiClient.Post("Api/Gemini/Workstation/Ping", Identification, postOnBackground: true);
		}

		private void PrepareToShutDown()
		{
			_shuttingDown = true;
			_tbiNotifications?.Dispose();
			_tbiNotifications = null;
		}

		/// <summary>
		/// For a map result, the new folders are merged, the root level is rebound, and the first
		/// backup schedule runs five seconds later so the new folders sync without waiting. For an
		/// edit result, the cached folder and its subfolders are updated in place. Either way a
		/// balloon is shown.
		/// </summary>
		private void ProcessFolderResult(object value)
		{
			if(value is WorkstationFolderMapResult mapResult)
			{
				UpdatefoldersByPath(mapResult.Folders);
				BindFolders();

				Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(task =>
				{
					_dispatcher.Invoke(() =>
					{
						_folderSynchronizers.FirstOrDefault()?.Execute();
					});
				});
			}
			else if(value is WorkstationFolderEditResult result)
			{
				// The edited folder is the one with the returned ID, whatever the grid's selection is now.
				var originalFolder = _dicFoldersByPath.Values.FirstOrDefault(folder => folder.ID == result.Entity.ID);

				originalFolder.Description = result.Entity.Description;
				originalFolder.Enabled = result.Entity.Enabled;
				originalFolder.Timestamp = result.Entity.Timestamp;

				// Enabling or disabling a folder is copied to every folder inside it (ignoring case,
				// a sibling that only shares the prefix is not inside).
				foreach(var folder in _dicFoldersByPath.Select(sel => sel.Value).Where(folder => IsInsideFolder(originalFolder.Path, folder.Path)))
				{
					folder.Enabled = originalFolder.Enabled;
				}

				// Rebinds the current level and steps up if it is now empty.
				RefreshFolders();
			}

			ShowBalloonTip(TranslationManager.Message.Get("ManagerWindow_Message021"));
		}

		/// <summary>
		/// Rebinds whatever level the breadcrumb points at and returns that mother folder, or null
		/// at the root. It allows a blank level, so an empty level is shown without popping.
		/// </summary>
		private WorkstationFolder RefreshCurrentFolderView()
		{
			var motherFolder = _workstationBreadCrumb.Count > 0 ? _workstationBreadCrumb.Peek() : null;

			this.BindFolders(motherFolder?.ID);

			return motherFolder;
		}

		private void RefreshFiles(object sender, RoutedEventArgs e)
		{
			(sender as Button).DisableTimeout(TimeSpan.FromSeconds(10), _dispatcher);

			// Clearing first is what makes LoadFiles rebuild rather than skip.
			_grdFiles.ItemsSource = null;
			LoadFiles();
		}

		/// <summary>
		/// If a mother folder is shown and its level came back empty, one breadcrumb entry is
		/// popped and the method repeats. This continues until a level has folders or the root is
		/// reached. For example, deleting the only child of B while viewing A then B steps back to
		/// A's children.
		/// </summary>
		private void RefreshFolders()
		{
			var motherFolder = RefreshCurrentFolderView();

			if(motherFolder == null || !(_grdFolders.ItemsSource is ObservableCollection<WorkstationFolderEntity> folders) || !folders.IsNullOrEmpty())
			{
				return;
			}

			_workstationBreadCrumb.Pop();

			RefreshFolders();
		}

		/// <summary>
		/// Unlike the private overload, this drops both caches and reloads the whole configuration
		/// from the server.
		/// </summary>
		private void RefreshFolders(object sender, RoutedEventArgs e)
		{
			(sender as Button).DisableTimeout(TimeSpan.FromSeconds(10), _dispatcher);

			_grdFolders.UnselectAll();

			ClearFolders();

			_dicFoldersByPath.Clear();
			_dicFilesByFolder.Clear();

			TryLoadConfig();
		}

		private void RefreshVersions(object sender, RoutedEventArgs e)
		{
			(sender as Button).DisableTimeout(TimeSpan.FromSeconds(10), _dispatcher);

			LoadVersions(true);
		}

		/// <summary>
		/// Does nothing after PrepareToShutDown has disposed the icon, or for an empty message. Any
		/// tip still showing is hidden first.
		/// </summary>
		private void ShowBalloonTip(string message)
		{
			if(_tbiNotifications != null && !string.IsNullOrEmpty(message))
			{
				_tbiNotifications.HideBalloonTip();
				_tbiNotifications.ShowBalloonTip(TranslationManager.Generic.Get("Warning"), message, BalloonIcon.None);
			}
		}

		/// <summary>
		/// When the flyout closes with a result, both the grid row and the cached file entity take
		/// the new Enabled value, and the entity also takes the new timestamp. The handler then
		/// unsubscribes itself and the flyout is removed.
		/// </summary>
		private void ShowFileFlyout(FileData fileData, WorkstationFolderFile fileEntity)
		{
			var fileForm = new FileForm(this, fileEntity);

			RoutedEventHandler fileForm_ClosingFinished = null;

			fileForm_ClosingFinished = (o, args) =>
			{
				if(fileForm.Result != null)
				{
					fileData.Enabled = fileForm.Result.Entity.Enabled;

					fileEntity.Enabled = fileForm.Result.Entity.Enabled;
					fileEntity.Timestamp = fileForm.Result.Entity.Timestamp;

					var files = _grdFiles.ItemsSource as List<FileData>;

					// Resetting the source makes the grid re-read the changed row.
					_grdFiles.ItemsSource = null;
					_grdFiles.ItemsSource = files;
				}

				fileForm.ClosingFinished -= fileForm_ClosingFinished;
				_fclFlyouts.Items.Remove(fileForm);
			};

			fileForm.ClosingFinished += fileForm_ClosingFinished;
			_fclFlyouts.Items.Add(fileForm);
			fileForm.IsOpen = true;
		}

		/// <summary>
		/// Only one folder form can be open at a time; _folderForm is cleared when its close
		/// animation finishes.
		/// </summary>
		private void ShowFolderFlyout()
		{
			if(_folderForm != null)
			{
				return;
			}

			var folderEntity = GetSelectedFolderEntity();

			_folderForm = new FolderForm(this, folderEntity);

			RoutedEventHandler folderForm_ClosingFinished = null;

			folderForm_ClosingFinished = (o, args) =>
			{
				_folderForm.ClosingFinished -= folderForm_ClosingFinished;
				_fclFlyouts.Items.Remove(_folderForm);

				_folderForm = null;
			};

			_folderForm.ClosingFinished += folderForm_ClosingFinished;
			_fclFlyouts.Items.Add(_folderForm);
			_folderForm.IsOpen = true;
		}

		/// <summary>
		/// Loops until the server accepts the password. An empty password shows an error and asks
		/// again; a rejected one asks again without a message. The negative (Minimize) button gives
		/// a null result, which closes the window; Closing then hides it to the tray, and the loop
		/// shows the dialog again. Unlocking resets the idle detector.
		/// </summary>
		private async void ShowLockWindow()
		{
			if(_isLocked)
			{
				return;
			}

			while(true)
			{
				_isLocked = true;

				var loginResult = await DialogManager.ShowLoginAsync(
					this,
					Title,
					TranslationManager.Generic.Get("Authentication"),
					new LoginDialogSettings()
					{
						ShouldHideUsername = true,
						PasswordWatermark = TranslationManager.Generic.Get("Password"),
						NegativeButtonVisibility = System.Windows.Visibility.Visible,
						NegativeButtonText = TranslationManager.Generic.Get("Minimize"),
						AffirmativeButtonText = TranslationManager.Generic.Get("Unlock"),
					});

				if(loginResult == null)
				{
					this.Close();
				}
				else if(string.IsNullOrEmpty(loginResult.Password))
				{
					await this.ShowMessageAsync(
						TranslationManager.Generic.Get("Error"),
						TranslationManager.Message.Get("ManagerWindow_Message015"));
				}
				else
				{
					var secret = new SecretKey
					{
						Password = loginResult.Password,
					};

					var result = await _apiClient.Post<SecretKey, bool>(
						"Api/Auth/Unlock",
						secret);

					if(result.Success && result.Value)
					{
						break;
					}
				}
			}

			_isLocked = false;
			_idleDetector.ClearIdle();
		}

		/// <summary>
		/// If the workstation is still undefined when the flyout closes, the config is reloaded,
		/// and LoadConfig reopens this flyout if the server still has none.
		/// </summary>
		private void ShowWorkstationFlyout()
		{
			var workstationForm = new WorkstationForm(this);

			RoutedEventHandler workstationForm_ClosingFinished = null;

			workstationForm_ClosingFinished = (o, args) =>
			{
				workstationForm.ClosingFinished -= workstationForm_ClosingFinished;
				_fclFlyouts.Items.Remove(workstationForm);

				if(!IsWorkstationDefined())
				{
					TryLoadConfig();
				}
			};

			workstationForm.ClosingFinished += workstationForm_ClosingFinished;
			_fclFlyouts.Items.Add(workstationForm);
			workstationForm.IsOpen = true;
		}

		/// <summary>
		/// Skips disabled folders and folders missing on disk. Every recently modified file except
		/// the security marker is synced, and its name is recorded. The full name set then goes to
		/// MissingFiles. If shutdown interrupted the loop, MissingFiles is skipped so a partial
		/// list is never reported.
		/// </summary>
		private async Task SyncFolder(WorkstationFolder folder)
		{
			if(folder == null || !folder.Enabled || !Directory.Exists(folder.Path))
			{
				return;
			}

			var directoryInfo = new DirectoryInfo(folder.Path);
			var serverPath = GetFolderServerPath(folder);
			var fileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			foreach(var fileInfo in directoryInfo.GetLastModifiedFiles(EnqueueErrorMessage))
			{
				if(_shuttingDown)
				{
					break;
				}

				if(!WorkstationSecurity.IsSecurityFile(folder, fileInfo.Name))
				{
					fileNames.Add(fileInfo.Name);
					await _fileTransferManager?.SyncFile(folder, serverPath, fileInfo, EnqueueErrorMessage);
				}
			}

			if(!_shuttingDown)
			{
				await _fileTransferManager?.MissingFiles(folder, fileNames);
			}
		}

		/// <summary>
		/// Does not start while a sync or delete is running, and skips the whole run while any
		/// folder is unsafe. Folders are read by index with the count rechecked on each pass,
		/// because mapping can add entries mid-run. A failure in one folder is reported and the
		/// loop moves on. The finally applies any transient details that arrived while the sync was
		/// running.
		/// </summary>
		private async void SyncFolders()
		{
			if(_isSynchronizing || _isDeletingFolder || _isDeletingFile)
			{
				return;
			}

			if(!string.IsNullOrEmpty(_workstationUnsafeMessage))
			{
				EnqueueUserMessage(_workstationUnsafeMessage);

				return;
			}

			try
			{
				_isSynchronizing = true;

				var folderIndex = 0;

				while(folderIndex < _dicFoldersByPath.Count)
				{
					var folder = _dicFoldersByPath.ElementAtOrDefault(folderIndex++).Value;

					try
					{
						// DeleteFolder reads this path to refuse deleting a folder that overlaps
						// it.
						_syncFolderPath = folder.Path;

						await this.SyncFolder(folder);
					}
					catch(Exception ex)
					{
						EnqueueErrorMessage(string.Format(TranslationManager.Message.Get("ManagerWindow_Message016"), folder?.Path), ex.ToString());
					}

					_syncFolderPath = null;

					if(_shuttingDown)
					{
						break;
					}
				}
			}
			finally
			{
				_isSynchronizing = false;

				UpdateTransientDetails(false);
			}
		}

		private void TabItemGotFocus(object sender, RoutedEventArgs e)
		{
			if(e.Source == _timFiles)
			{
				LoadFiles();
			}
			else if(e.Source == _timVersions)
			{
				LoadVersions();
			}
		}

		/// <summary>
		/// Runs every five seconds; nulling each source first makes both grids re-read the
		/// snapshot.
		/// </summary>
		private void TransferSync()
		{
			var transfers = _fileTransferManager?.GetTransfers();

			_grdFileTransfer.ItemsSource = null;
			_grdFileTransfer.ItemsSource = transfers;
			_grdFileTransferTray.ItemsSource = null;
			_grdFileTransferTray.ItemsSource = transfers;
		}

		/// <summary>
		/// Refused while syncing. The schedules are disposed before the reload so no sync runs
		/// against half-loaded maps; BindConfig builds them again.
		/// </summary>
		private async void TryLoadConfig()
		{
			if(_isSynchronizing)
			{
				await this.ShowMessageAsync(
						TranslationManager.Generic.Get("Warning"),
						TranslationManager.Message.Get("ManagerWindow_Message008"));

				return;
			}

			ShowBalloonTip(TranslationManager.Message.Get("ManagerWindow_Message020"));

			DisposeFolderSynchronizers();

			ExecuteAction(() =>
			{
				LoadConfig();
			}, TranslationManager.Message.Get("ManagerWindow_Message020"));
		}

		/// <summary>
		/// Passed to the API client as its login-renewal callback. It drops cookies and logs in
		/// again silently from the stored identification. If that fails, the app shuts down and the
		/// method returns false.
		/// </summary>
		private async Task<bool> TryToRenewLogin()
		{
			ApiConfig.ResetCookieContainer();

			var loginResult = await LoginTokenHelper.Login(_apiClient, Identification, silent: true);

			if(loginResult != LoginFromTokenResult.Success)
			{
				PrepareToShutDown();

				Application.Current.Shutdown();

				return false;
			}

			return true;
		}

		/// <summary>
		/// Removes descendants depth-first, then the folder itself, from both caches. Only local
		/// state changes here.
		/// </summary>
		private void UnbindWorkstationFolder(WorkstationFolder folder)
		{
			if(_dicFoldersByPath == null)
			{
				return;
			}

			foreach(var subFolder in _dicFoldersByPath.Values.Where(ent => ent.WorkstationFolderID_Mother == folder.ID))
			{
				UnbindWorkstationFolder(subFolder);
			}

			_dicFoldersByPath.TryRemove(folder.Path, out var _);
			_dicFilesByFolder.TryRemove(folder, out var _);
		}

		/// <summary>
		/// Inserts or replaces entries by path; a returned entity replaces any cached one with the
		/// same path, ignoring case.
		/// </summary>
		private void UpdatefoldersByPath(IList<WorkstationFolder> entities)
		{
			if(entities.IsNullOrEmpty())
			{
				return;
			}

			foreach(var entity in entities)
			{
				_dicFoldersByPath[entity.Path] = entity;
			}
		}

		private void UpdateTransientDetails()
		{
			UpdateTransientDetails(true);
		}

		/// <summary>
		/// The timer path loads details if none are pending; the SyncFolders path passes false to
		/// apply only what is pending. While a sync runs, the details are kept for later. Once
		/// applied, they are cleared.
		/// </summary>
		private async void UpdateTransientDetails(bool load)
		{
			if(_transientDetails == null && load)
			{
				var response = await _apiClient.Post<WorkstationIdentification, WorkstationTransientDetails>(
				"Api/Gemini/Workstation/TransientDetails",
				Identification,
				postOnBackground: true);

				if(response.Success)
				{
					_transientDetails = response.Value;
				}
			}

			if(_isSynchronizing || _transientDetails == null)
			{
				return;
			}

			try
			{
				_fileTransferManager.ConfigureFilesAndExtensions(_transientDetails.FilesAndExtensionsPermission);

				if(!_transientDetails.Frequencies.IsNullOrEmpty())
				{
					// Frequencies from the server replace the schedules; with none, the current
					// schedules stay.
					InitializeFolderSynchronizers(_transientDetails.Frequencies);
				}
			}
			finally { _transientDetails = null; }
		}

		/// <summary>
		/// Binds a snapshot so later enqueues and dequeues do not change the list the grids hold.
		/// </summary>
		private void UserMessagesSync()
		{
			var userMessages = _userMessages.ToList();

			_grdUserMessages.ItemsSource = null;
			_grdUserMessages.ItemsSource = userMessages;

			_grdUserMessagesTray.ItemsSource = null;
			_grdUserMessagesTray.ItemsSource = userMessages;
		}

		/// <summary>
		/// Refuses an empty selection, a selection of every version, and any selection that
		/// includes index 0, the newest version given the descending sort. For example, with [v3,
		/// v2, v1], selecting v3 is refused and selecting v2 and v1 is allowed. Otherwise it asks
		/// for confirmation.
		/// </summary>
		private async Task<bool> ValidateDeleteVersions(IList<FileVersion> versions, IList<FileVersion> selectedVersions)
		{
			string message = null;

			if(selectedVersions.Count == 0)
			{
				message = TranslationManager.Message.Get("ManagerWindow_Message005");
			}
			else if(selectedVersions.Count == (_grdVersions.ItemsSource as IList<FileVersion>).Count)
			{
				message = TranslationManager.Message.Get("ManagerWindow_Message006");
			}
			else
			{
				foreach(var selectedVersion in selectedVersions)
				{
					if(versions.IndexOf(selectedVersion) == 0)
					{
						message = TranslationManager.Message.Get("ManagerWindow_Message007");

						break;
					}
				}
			}

			if(message != null)
			{
				await this.ShowMessageAsync(
					TranslationManager.Generic.Get("Warning"),
					message);

				return false;
			}

			var result = await DialogManager.ShowMessageAsync(
					this,
					TranslationManager.Generic.Get("Warning"),
					TranslationManager.Generic.Get("ConfirmDelete"),
					MessageDialogStyle.AffirmativeAndNegative,
					new MetroDialogSettings()
					{
						DefaultButtonFocus = MessageDialogResult.Affirmative,
						AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
						NegativeButtonText = TranslationManager.Generic.Get("No"),
					});

			return result == MessageDialogResult.Affirmative;
		}

		/// <summary>
		/// The folder is pushed before binding because BindFolders pops it again when the folder
		/// has no children.
		/// </summary>
		private void ViewFolderChildren()
		{
			var motherFolder = GetSelectedFolderEntity();

			if(motherFolder != null)
			{
				_workstationBreadCrumb.Push(motherFolder);

				BindFolders(motherFolder.ID, false);
			}
		}

		/// <summary>
		/// Pops the shown folder and binds its mother's level. With breadcrumb [A, B] it pops B and
		/// shows A's children, and A stays on top. An empty stack shows the root.
		/// </summary>
		private void ViewParentFolder(object sender, RoutedEventArgs e)
		{
			var motherFolder = _workstationBreadCrumb.Count > 0 ? _workstationBreadCrumb.Pop() : null;

			BindFolders(motherFolder?.WorkstationFolderID_Mother);
		}

        #endregion
        #region Private Properties

        /// <summary>
        /// Set by EnsureFolderSecurity; while it is non-empty, every SyncFolders run only queues
        /// this text.
        /// </summary>
        public string _workstationUnsafeMessage;

		/// <summary>
		/// Created in the constructor with the error and login-renewal callbacks, and set to null
		/// in Logoff.
		/// </summary>
		internal ApiClient _apiClient;

		#endregion
	}
}
