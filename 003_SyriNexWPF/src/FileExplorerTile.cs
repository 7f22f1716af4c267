/*
 * Drives one browser pane: SetPath and Back move through a history stack, and each move calls
 * _GetIO, which lists the folder on a thread-pool task and replaces Items with new Item objects.
 * For UNC paths _GetIO first resolves the host and calls Authenticate, which tries the shared
 * CredentialCache, then the PasswordVault, then a credential dialog, before touching the share.
 * Every Item reports clicks, selection changes and requests back through events that the tile
 * wires up when it builds the list and unhooks before the next listing. _selectedItems is kept in
 * step only through IsSelectedChanged. Copy, paste, delete and F5 arrive through EvaluateKeyDown.
 */
using SyriNex.WPF.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.IO.Enumeration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyriNex.WPF
{
    public class FileExplorerTile : CryBaseViewModel
    {
        /// <summary>
        /// The vault and the cache are kept as references to the caller's objects, so credentials
        /// that one tile adds or removes are seen by every other tile given the same instances.
        /// </summary>
        Windows.Security.Credentials.PasswordVault _vault;
        CredentialCache _netCache;

        /// <summary>
        /// Setting the start path here runs a first listing straight away; Path is still empty at
        /// that point, so nothing is pushed onto the history.
        /// </summary>
        public FileExplorerTile(ref Windows.Security.Credentials.PasswordVault vault, ref CredentialCache cache, string startPath = "")
        {
            _vault = vault;
            _netCache = cache;

            UriExpandCommand = new CryCommandEmpty(() =>
            {
                UriExpanded = !UriExpanded;
            }, () => true);
            ContextMenuData = new WinIOContext();

            if (!string.IsNullOrWhiteSpace(startPath))
                SetPath(startPath);
            else
                SetPath(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        /// <summary>
        /// Each event starts with an empty handler, so Invoke can be called without a null check
        /// even when nobody has subscribed.
        /// </summary>
        public event Action<FileExplorerTile, string, string> Notification = (FileExplorerTile d, string e, string n) => { };
        /// <summary>
        /// Carries the source file paths and the destination folder; the tile performs no copying
        /// itself and leaves that to the subscriber.
        /// </summary>
        public event Action<FileExplorerTile, string[], string> CopyRequest = (FileExplorerTile d, string[] e, string n) => { };
        public event Action<FileExplorerTile, Item> OpenInNewExplorerRequest = (FileExplorerTile d, Item e) => { };

        string _path = "";
        public string Path
        {
            get { return _path; }
            set { _path = value; Changed(); }
        }

        Dock _dockPosition;
        public Dock DockPosition
        {
            get { return _dockPosition; }
            set { _dockPosition = value; Changed(); }
        }

        bool _isFocused;
        public bool IsFocused
        {
            get { return _isFocused; }
            set { _isFocused = value; Changed(); }
        }

        bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; Changed(); }
        }

        List<Item> _items = new List<Item>();
        public List<Item> Items
        {
            get { return _items; }
            set { _items = value; Changed(); }
        }

        List<Item> _selectedItems = new List<Item>();
        /// <summary>
        /// Works as a stack: SetPath pushes the path being left and Back pops the newest entry.
        /// </summary>
        ObservableCollection<string> _previousPaths = new ObservableCollection<string>();
        public ObservableCollection<string> PreviousPaths
        {
            get { return _previousPaths; }
        }

        WinIOContext _ContextMenuData;
        public WinIOContext ContextMenuData
        {
            get { return _ContextMenuData; }
            set
            {
                _ContextMenuData = value;
                Changed();
            }
        }

        public ICommand UriExpandCommand { get; }
        bool _uriExpanded = false;
        public bool UriExpanded
        {
            get { return _uriExpanded; }
            set { _uriExpanded = value; Changed(); }
        }

        /// <summary>
        /// Pushes the current path before replacing it and clears the selection, because the
        /// selected items belong to the listing that is about to be discarded.
        /// </summary>
        public void SetPath(string path)
        {
            if (!string.IsNullOrWhiteSpace(Path))
            {
                _previousPaths.Add(Path);
                Changed(nameof(PreviousPaths));
            }

            _selectedItems.Clear();
            Path = path;
            _GetIO();
        }

        /// <summary>
        /// Assigns Path directly rather than through SetPath, so going back never pushes the page
        /// being left; with history ["C:\", "C:\a\"], Back loads "C:\a\" and leaves ["C:\"].
        /// </summary>
        public void Back()
        {
            if (_previousPaths.Count > 0)
            {
                Path = _previousPaths.Last();
                _previousPaths.RemoveAt(_previousPaths.Count - 1);
                _GetIO();
            }
        }

        public void EvaluateKeyDown(KeyEventArgs e)
        {
            try
            {
                // Only the left Ctrl key is checked, so right Ctrl with V or C falls through to
                // the F5 and Delete branches, and neither of those matches.
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if (e.Key == Key.V)
                    {
                        e.Handled = true;
                        StringCollection files = Clipboard.GetFileDropList();
                        if (files.Count == 0)
                            return;

                        var fs = new string[files.Count];
                        files.CopyTo(fs, 0);

                        // The clipboard file list goes out as an array, with the current folder as
                        // the target of the paste.
                        CopyRequest.Invoke(this, fs, Path);
                        return;
                    }

                    if (e.Key == Key.C)
                    {
                        e.Handled = true;
                        CopyToClipBoard();
                        return;
                    }
                }
                else if (e.Key == Key.F5)
                {
                    e.Handled = true;
                    _GetIO();
                    return;
                }
                else if (e.Key == Key.Delete && _selectedItems.Count > 0)
                {
                    e.Handled = true;

                    var title = "Warning";
                    var text = "Do you realy want to delete the following files?";
                    var subtext = "Files";
                    var list = _selectedItems.Select(item => item.Path).ToArray();
                    if (CryListMessagebox.Create(title, text, subtext, list) == MessageboxButton.Yes)
                    {
                        // The loop only reads _selectedItems; the reload happens afterwards and
                        // replaces the listing the selection belonged to.
                        foreach (var item in _selectedItems)
                        {
                            if (item.IsFile)
                                File.Delete(item.Path);
                        }

                        _GetIO();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Sets IsLoading at once, then does all file-system and network work on a pool thread, so
        /// Items and IsLoading change from that thread; the finally block clears IsLoading on every
        /// exit, including the early returns after a message.
        /// </summary>
        void _GetIO()
        {
            IsLoading = true;
            _selectedItems.Clear();
            Task.Run(() =>
            {
                try
                {
                    // Unhooks the old items before building the new list, so items that are
                    // dropped can no longer reach the tile's handlers.
                    if (Items != null)
                        foreach (var item in Items)
                            DisconnectIOEvents(item);

                    var items = new List<Item>();

                    //Do so only if it is a network path, indicated by the start '\\'
                    if (_path.StartsWith(@"\\"))
                    {
                        // The two leading backslashes are stripped before splitting, so
                        // "\\server\share\dir" gives ["server", "share", "dir"] and the host name
                        // is the first segment.
                        var sections = _path.Substring(@"\\".Length).Split(@"\");
                        if (sections.Length == 0)
                        {
                            CryMessagebox.Create("The path does not seem to be correct, it cannot be accessed.", "");
                            return;
                        }

                        var hostname = sections[0];
                        IPAddress[] adds;
                        try
                        {
                            // Name resolution failures arrive as SocketException; the message is
                            // shown and the listing stops without changing Items.
                            adds = Dns.GetHostAddresses(hostname);
                        }
                        catch (SocketException ex)
                        {
                            CryMessagebox.Create(ex.Message, "");
                            return;
                        }

                        if (adds.Length == 0)
                        {
                            CryMessagebox.Create("The path does not seem to be correct, it cannot be accessed.", "");
                            return;
                        }

                        try
                        {
                            // Only the first resolved address is used, and that address is the key
                            // for the credential cache.
                            var result = Authenticate(adds.First(), hostname, _path);
                            // The three results of Authenticate lead to different outcomes: false
                            // gives !false = true, so the message appears and the listing stops;
                            // true gives false, so the listing goes on; null (the dialog was
                            // cancelled) gives a null negation, ?? turns it into false, and the
                            // listing is attempted anyway with no message.
                            if (!result ?? false)
                            {
                                CryMessagebox.Create("The credentials are either wrong or the path is incorrect." + Environment.NewLine + "This can also indicate that you do not have permissions to access this path.", "");
                                return;
                            }
                        }
                        catch { throw; }
                    }

                    // For network paths this is reached only after authentication, and it uses
                    // whatever credentials are now registered in the cache.
                    var dirs = Directory.GetDirectories(_path);
                    IEnumerable<string> files = Directory.GetFiles(_path);

                    // Folders come first and files after them, each group ordered by CustomSort.
                    List<string> adirs = dirs.CustomSort().ToList();
                    files = files.CustomSort().ToList();

                    foreach (var dir in adirs)
                    {
                        // A trailing backslash is added to folder paths, so a folder item's Path
                        // ends in a separator and is passed to SetPath in that form on
                        // double-click.
                        var curItem = new Item(this, dir + @"\", false);
                        ConnectIOEvents(curItem);
                        items.Add(curItem);
                    }
                    foreach (var file in files)
                    {
                        var curItem = new Item(this, file, true);
                        ConnectIOEvents(curItem);
                        items.Add(curItem);
                    }

                    // Replacing the whole list through the setter raises one change notification,
                    // rather than one per item.
                    Items = items;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    throw;
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }

        /// <summary>
        /// This must stay symmetric with DisconnectIOEvents; a handler hooked here but not unhooked
        /// there keeps the tile subscribed to items that are no longer shown.
        /// </summary>
        void ConnectIOEvents(Item item)
        {
            item.MouseLeftButtonUp += DirIOControl_MouseLeftButtonUp;
            item.MouseRightButtonUp += DirIOControl_MouseRightButtonUp;
            item.MouseDoubleClick += DirIOControl_MouseDoubleClick;
            item.IsSelectedChanged += DirIOControl_IsSelectedChanged;
            item.Request += DirIOControl_Request;
        }

        void DisconnectIOEvents(Item item)
        {
            item.MouseLeftButtonUp -= DirIOControl_MouseLeftButtonUp;
            item.MouseRightButtonUp -= DirIOControl_MouseRightButtonUp;
            item.MouseDoubleClick -= DirIOControl_MouseDoubleClick;
            item.IsSelectedChanged -= DirIOControl_IsSelectedChanged;
            item.Request -= DirIOControl_Request;
        }

        /// <summary>
        /// Returns true when the cache already holds a credential for the address, or when a newly
        /// obtained credential passes a test listing; false when the test fails or any exception
        /// escapes; null when the credential dialog is closed without confirming.
        /// </summary>
        bool? Authenticate(IPAddress xAddress, string domain, string sTestPath)
        {
            try
            {
                // The cache key is "\\" plus the IP address, port 445 and the "Negotiate" scheme;
                // Add and Remove below must use the same three values or they address a different
                // entry.
                var userCreds = _netCache.GetCredential(@"\\" + xAddress.ToString(), 445, "Negotiate");
                NetworkCredential creds = userCreds;

                // A cached credential is trusted without a test listing; only credentials found in
                // the vault or typed into the dialog are checked against sTestPath.
                if (creds == null)
                {
                    string saveUser = null;
                    // The vault is searched by host name first and then by the IP text, so an
                    // entry saved under either key is found.
                    if (!string.IsNullOrWhiteSpace(domain))
                        creds = TryGetCredentials(domain);

                    if (creds == null)
                        creds = TryGetCredentials(xAddress.ToString());

                    if (creds == null)
                    {
                        bool? retVal = false;
                        CredentialDialog dialog = null;
                        // The dialog is built and shown through Dispatcher.Invoke because this
                        // method runs on the pool thread started by _GetIO, and the dialog is a
                        // WPF window.
                        retVal = Dispatcher.Invoke(() =>
                        {
                            dialog = new CredentialDialog();
                            dialog.Owner = Window.GetWindow(this);
                            // SaveCreds is reset before the dialog opens and read back afterwards,
                            // so the dialog alone decides whether the entered credentials are
                            // written to the vault.
                            dialog.SaveCreds = false;
                            return dialog.ShowDialog();
                        });

                        if (dialog == null || retVal != true)
                            return null;

                        string[] parts = dialog.Creds.Username.Split(@"\");
                        if (parts.Length == 1)
                            parts = new string[] { "", parts[0] };
                        creds = new NetworkCredential(parts[1], dialog.Creds.Password, parts[0]);
                        if (dialog.SaveCreds)
                            saveUser = dialog.Creds.Username;
                    }
                    else
                    {
                        // Vault entries come back with the domain still inside UserName, so they
                        // are split the same way the dialog input is.
                        var parts = creds.UserName.Split(@"\");
                        if (parts.Length == 1)
                            parts = new string[] { "", parts[0] };
                        creds = new NetworkCredential(parts[1], creds.Password, parts[0]);
                    }

                    // The credential is registered before the test, because the test listing needs
                    // it in the cache in order to reach the share.
                    _netCache.Add(@"\\" + xAddress.ToString(), 445, "Negotiate", creds);

                    try
                    {
                        Directory.GetDirectories(sTestPath);
                    }
                    catch (Exception ex)
                    {
                        CryMessagebox.Create(ex.ToString(), "");
                        // On failure the entry is removed again, so the next visit does not take
                        // the untested-cache path and prompts or consults the vault once more.
                        _netCache.Remove(@"\\" + xAddress.ToString(), 445, "Negotiate");

                        return false;
                    }
                    if (saveUser != null)
                        SaveUserCreds(domain, saveUser, creds.Password);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first vault entry for the resource, or null; any exception, including the
        /// one PasswordVault raises when a resource has no entries, also becomes null.
        /// </summary>
        NetworkCredential TryGetCredentials(string domain)
        {
            try
            {
                var userData = _vault.FindAllByResource(domain);
                if (userData != null && userData.Count() > 0)
                {
                    var user = userData.FirstOrDefault();
                    if (user != null)
                    {
                        // Entries returned by FindAllByResource do not carry the password until
                        // RetrievePassword is called, so this must happen before Password is read.
                        user.RetrievePassword();
                        return new NetworkCredential(user.UserName, user.Password);
                    }
                }

                return null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Any existing entry for this resource and user name is removed before the new one is
        /// added, so the vault keeps one entry per resource and user.
        /// </summary>
        bool SaveUserCreds(string domain, string sUserName, string sPW)
        {
            try
            {
                if (HasUserData(domain))
                    DeleteCredential(domain, sUserName);

                IntPtr ptrPassword = IntPtr.Zero;
                Windows.Security.Credentials.PasswordCredential credential;
                try
                {
                    credential = new Windows.Security.Credentials.PasswordCredential(domain, sUserName, sPW.Trim());
                }
                finally { Marshal.ZeroFreeGlobalAllocUnicode(ptrPassword); }

                _vault.Add(credential);
                return true;
            }
            catch { throw; }
        }

        void DeleteCredential(string domain, string user)
        {
            try
            {
                var credential = _vault.Retrieve(domain, user);
                _vault.Remove(credential);
            }
            catch { throw; }
        }

        bool HasUserData(string domain)
        {
            try { return TryGetCredentials(domain) != null; }
            catch { throw; }
        }

        /// <summary>
        /// Toggles the clicked item; with bOverWrite the others are cleared first. For example,
        /// plain-clicking the only selected item deselects it in DeselectAll and the toggle then
        /// selects it again, so it stays selected.
        /// </summary>
        void ChangeSelection(Item pressedItem, bool bOverWrite = false)
        {
            if (bOverWrite)
                DeselectAll();

            pressedItem.IsSelected = !pressedItem.IsSelected;
        }

        /// <summary>
        /// Terminates only because setting IsSelected to false raises IsSelectedChanged, and the
        /// tile's handler removes the item from _selectedItems; each pass shrinks the list by one.
        /// </summary>
        void DeselectAll()
        {
            while (_selectedItems.Count > 0)
            {
                var item = _selectedItems[0];
                item.IsSelected = false;
                _selectedItems.Remove(item);
            }
        }

        /// <summary>
        /// Copies the paths of all selected items, not just the one that raised the request, and
        /// reports through Notification so the host can show a message.
        /// </summary>
        void CopyToClipBoard()
        {
            StringCollection files = new StringCollection();

            foreach (var selectedFile in _selectedItems)
                files.Add(selectedFile.Path);

            if (files.Count == 0)
                return;
            Clipboard.SetFileDropList(files);
            Notification.Invoke(this, "Copied to clipboard", "");
        }

        void DirIOControl_MouseDoubleClick(Item sender, IOClickEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    var item = sender;
                    if (item.IsFile)
                    {
                        try
                        {
                            try
                            {
                                // Process.Start with only a path does not use the shell on .NET,
                                // so documents and other non-executables throw a non-IO exception
                                // and fall through to the shell-execute retry below.
                                System.Diagnostics.Process.Start(item.Path);
                            }
                            catch (System.IO.IOException ex)
                            {
                                // IO exceptions are reported to the user and do not get the
                                // shell-execute retry.
                                CryMessagebox.Create(ex.Message, "");
                            }
                            catch
                            {
                                try
                                {
                                    System.Diagnostics.Process cmd = new System.Diagnostics.Process();
                                    cmd.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                                    cmd.StartInfo.FileName = item.Path;
                                    cmd.StartInfo.Verb = "";
                                    // Shell execute lets Windows open the file with its registered
                                    // application.
                                    cmd.StartInfo.UseShellExecute = true;
                                    cmd.Start();
                                }
                                catch (Exception ex)
                                {
                                    CryMessagebox.Create(ex.Message, "");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CryMessagebox.Create(ex.ToString(), "");
                        }
                    }
                    else
                        SetPath(item.Path);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Right-clicking without Ctrl clears the selection; Item.InvokeMouseRightButtonUp then
        /// selects the clicked item after this handler returns, so the clicked item ends up as the
        /// only selection.
        /// </summary>
        void DirIOControl_MouseRightButtonUp(Item sender, IOClickEventArgs e)
        {
            if (!e.CtrlPressed)
                DeselectAll();
        }

        /// <summary>
        /// Left Ctrl adds or removes the clicked item from the selection; a plain click makes it
        /// the only selection through ChangeSelection with overwrite.
        /// </summary>
        void DirIOControl_MouseLeftButtonUp(Item sender, IOClickEventArgs e)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                    ChangeSelection(sender);
                else
                    ChangeSelection(sender, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// This is the only place _selectedItems changes apart from SetPath clearing it, so
        /// selection must always go through Item.IsSelected for the list to stay accurate.
        /// </summary>
        void DirIOControl_IsSelectedChanged(Item sender, bool isSelected)
        {
            if (isSelected)
                _selectedItems.Add(sender);
            else if (_selectedItems.Contains(sender))
                _selectedItems.Remove(sender);
        }

        /// <summary>
        /// Copy is handled here, and opening in a new pane is passed on to the host through
        /// OpenInNewExplorerRequest.
        /// </summary>
        void DirIOControl_Request(Item item, Item.RequestType request)
        {
            switch (request)
            {
                case Item.RequestType.Copy: CopyToClipBoard(); break;
                case Item.RequestType.OpenNewExplorer: OpenInNewExplorerRequest.Invoke(this, item); break;
                default: break;
            }
        }

        /// <summary>
        /// One folder or file row. It holds its state for binding and turns UI actions into events
        /// that the owning tile subscribes to.
        /// </summary>
        public class Item : CryBaseViewModel
        {
            public enum RequestType
            {
                OpenNewExplorer,
                Copy,
                Paste,
                Cut
            }

            public event IOClickEventHandler MouseLeftButtonUp = (Item d, IOClickEventArgs e) => { };//Called on left mouse button up
            public event IOClickEventHandler MouseRightButtonUp = (Item d, IOClickEventArgs e) => { };//Called on right mouse button up
            public event IOClickEventHandler MouseDoubleClick = (Item d, IOClickEventArgs e) => { };//Called on time where the file is for example started/folder is opened
            /// <summary>
            /// All events start with empty handlers, so the Invoke calls in this class never meet a
            /// null delegate.
            /// </summary>
            public event Action<Item, bool> IsSelectedChanged = (Item d, bool e) => { };//Called on the time where, `IsSelected` is changed
            public event Action<Item, RequestType> Request = (Item d, RequestType e) => { };

            string _name = "";
            public string Name
            {
                get { return _name; }
                set { _name = value; Changed(); }
            }

            string _path = "";
            public string Path
            {
                get { return _path; }
                set { _path = value; Changed(); }
            }

            bool _isFile;
            public bool IsFile
            {
                get { return _isFile; }
                set { _isFile = value; Changed(); }
            }

            ImageSource _icon;
            public ImageSource Icon
            {
                get { return _icon; }
                set { _icon = value; Changed(); }
            }

            bool _isSelected;
            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    // The event is raised on every assignment, even when the value stays the same,
                    // and before the property-changed notification.
                    _isSelected = value;
                    IsSelectedChanged.Invoke(this, _isSelected);
                    Changed();
                }
            }

            FileExplorerTile _tile;
            public FileExplorerTile Tile
            {
                get { return _tile; }
                set { _tile = value; Changed(); }
            }

            bool _isContextMenuVisible;
            public bool IsContextMenuVisible
            {
                get { return _isContextMenuVisible; }
                set { _isContextMenuVisible = value; Changed(); }
            }

            /// <summary>
            /// The fields are set directly, without change notifications, because nothing is bound
            /// yet during construction. A folder's name comes from DirectoryInfo, which ignores a
            /// trailing separator, so "C:\data\" gives "data".
            /// </summary>
            public Item(string path, bool isFile)
            {
                _path = path;
                _isFile = isFile;

                if (IsFile)
                    Name = System.IO.Path.GetFileName(path);
                else
                    Name = (new DirectoryInfo(path)).Name;
            }

            public Item(FileExplorerTile tile, string path, bool isFile) : this(path, isFile)
            {
                _tile = tile;
            }

            public void InvokeMouseLeftButtonUp(IOClickEventArgs e)
            {
                MouseLeftButtonUp.Invoke(this, e);
            }

            public void InvokeMouseDoubleClick(IOClickEventArgs e)
            {
                MouseDoubleClick.Invoke(this, e);
            }

            /// <summary>
            /// Subscribers run first and may set Cancel; only when they leave it unset does the
            /// item select itself and show its context menu.
            /// </summary>
            public void InvokeMouseRightButtonUp(IOClickEventArgs e)
            {
                MouseRightButtonUp.Invoke(this, e);
                if (!e.Cancel)
                {
                    IsSelected = true;
                    IsContextMenuVisible = true;
                }
            }



            /// <summary>
            /// Only folders can be opened in another pane; for a file the call does nothing.
            /// </summary>
            public void OpenInNewExplorer()
            {
                if (!IsFile)
                    Request.Invoke(this, RequestType.OpenNewExplorer);
            }

            /// <summary>
            /// For a file, Explorer's /select switch opens the parent folder with the file
            /// highlighted; the path is quoted so spaces do not split it. A folder path is passed
            /// to Explorer as it is.
            /// </summary>
            public void OpenInWinEx()
            {
                if (IsFile)
                    System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{Path}\"");
                else
                    System.Diagnostics.Process.Start("explorer.exe", Path);
            }

            /// <summary>
            /// Copy, Paste and Cut do no work themselves; they only raise Request for the tile to
            /// handle.
            /// </summary>
            public void Copy()
            {
                Request.Invoke(this, RequestType.Copy);
            }

            public void Paste()
            {
                Request.Invoke(this, RequestType.Paste);
            }

            public void Cut()
            {
                Request.Invoke(this, RequestType.Cut);
            }
        }
    }
}
