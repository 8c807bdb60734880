/*
 * Collects file-system events under one folder into four pending lists. Once no event has arrived
 * for 200 ms, it replays them in a fixed priority. Only the change case calls out, sending the
 * last changed file to the shared Jalrotor's guardarFitxer. Each handler disables the timer,
 * queues its event and enables the timer again, which restarts the countdown, so a burst of events
 * is handled as one batch. Handlers and processChanges touch the lists only under lockThis. Stop
 * assumes Start succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Timers;

namespace ZalbeTix.Utils
{
    public class FSWatcher
    {
        /// <summary>
        /// AutoReset is left true, so without the disable in handleFileSystemChange this timer
        /// would fire every 200 ms.
        /// </summary>
        private Timer changeNotifier;

        /// <summary>
        /// Guards the four lists and the timer toggling. Watcher events and the timer's Elapsed
        /// both run on thread-pool threads, so they can overlap.
        /// </summary>
        private object lockThis = new object();

        /// <summary>
        /// Watches the parent folder for attribute and size changes only; handleChangeEvent drops
        /// its events for paths outside watchPath.
        /// </summary>
        public FileSystemWatcher parentFolderWatcher = null;
        public FileSystemWatcher subfolderWatcher = null;

        /// <summary>
        /// Pending events in arrival order, one list per kind. processChanges empties them, and
        /// replaces all four with new empty lists when it fails.
        /// </summary>
        private List<FSOPCreateVO> createList = new List<FSOPCreateVO>();
        private List<FSOPDeleteVO> deleteList = new List<FSOPDeleteVO>();
        private List<FSOPRenameVO> renameList = new List<FSOPRenameVO>();
        private List<FSOPChangeVO> changeList = new List<FSOPChangeVO>();

        private string watchPath = null;

        public List<String> rutesIgnorar = new List<String>();

        public FSWatcher(string path)
        {
            try
            {
                this.watchPath = path;
            }
            catch (Exception)
            {
            }
        }

        public Boolean Start()
        {
            try
            {
                // With a null or empty path, Start creates nothing and returns false; a later Stop
                // then throws inside its try and returns false too.
                if (!String.IsNullOrEmpty(this.watchPath))
                {
                    Debug.Print("ESCOLTO QUE PASSA A LA CARPETA: " + this.watchPath);
                    // El temporitzador existeix abans que els watchers puguin llançar cap esdeveniment
                    changeNotifier = new System.Timers.Timer(200);
                    changeNotifier.Elapsed += handleFileSystemChange;

                    subfolderWatcher = new FileSystemWatcher();
                    subfolderWatcher.Path = this.watchPath;
                    subfolderWatcher.IncludeSubdirectories = true;
                    // Changed covers size, last-write and creation-time changes, while Created,
                    // Deleted and Renamed cover file and folder names.
                    subfolderWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;

                    subfolderWatcher.Created += handleCreateEvent;
                    subfolderWatcher.Deleted += handleDeleteEvent;
                    subfolderWatcher.Renamed += handleRenameEvent;
                    subfolderWatcher.Changed += handleChangeEvent;
                    subfolderWatcher.EnableRaisingEvents = true;

                    parentFolderWatcher = new FileSystemWatcher();
                    // GetDirectoryName keeps a trailing separator's folder, so "C:\a\b\" makes
                    // this watch C:\a\b, while "C:\a\b" makes it watch C:\a.
                    parentFolderWatcher.Path = System.IO.Path.GetDirectoryName(this.watchPath);
                    parentFolderWatcher.IncludeSubdirectories = true;
                    parentFolderWatcher.NotifyFilter = NotifyFilters.Attributes | NotifyFilters.Size;
                    // Shares the handler with subfolderWatcher, so one write can be queued twice;
                    // processarCanvisGuardar keeps only the last entry, so this does not cause two
                    // saves within one batch.
                    parentFolderWatcher.Changed += handleChangeEvent;
                    parentFolderWatcher.EnableRaisingEvents = true;

                    return true;
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }

            return false;
        }

        public Boolean Stop()
        {
            try
            {
                // Disposes the parent watcher, then the subfolder watcher, then the timer. An
                // exception at any step skips the rest and makes Stop return false.
                parentFolderWatcher.EnableRaisingEvents = false;
                parentFolderWatcher.Dispose();
                parentFolderWatcher = null;

                subfolderWatcher.EnableRaisingEvents = false;
                subfolderWatcher.Dispose();
                subfolderWatcher = null;

                changeNotifier.Dispose();

                return true;
            }
            catch (Exception)
            {

            }

            return false;
        }

        private void handleChangeEvent(object sender, FileSystemEventArgs args)
        {
            try
            {
                lock (lockThis)
                {
                    // Adding a separator to both sides makes the prefix test match whole folder
                    // names. With watchPath C:\docs, the paths C:\docs\a.txt and C:\docs pass, but
                    // C:\docs2\a.txt does not.
                    if ((args.FullPath + Path.DirectorySeparatorChar).StartsWith(watchPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    {
                        changeNotifier.Enabled = false;
                        // Queues only existing files whose extension is not exactly .tmp or .TMP
                        // (.Tmp still passes). Changes to folders, or to files already gone, are
                        // ignored.
                        if ((Path.GetExtension(args.FullPath) != ".tmp") && (Path.GetExtension(args.FullPath) != ".TMP") && (File.Exists(args.FullPath)))
                            changeList.Add(new FSOPChangeVO(args.FullPath, args.ChangeType));
                        changeNotifier.Enabled = true;
                    }
                }
            }
            finally
            {

            }
        }
        private void handleCreateEvent(object sender, FileSystemEventArgs args)
        {
            try
            {
                lock (lockThis)
                {
                    changeNotifier.Enabled = false;
                    // Every creation is queued, including folders and .tmp files; processChanges
                    // decides what each one means.
                    createList.Add(new FSOPCreateVO(args.FullPath));
                    changeNotifier.Enabled = true;
                }
            }
            finally
            {

            }
        }
        private void handleDeleteEvent(object sender, FileSystemEventArgs args)
        {
            try
            {
                lock (lockThis)
                {
                    changeNotifier.Enabled = false;
                    deleteList.Add(new FSOPDeleteVO(args.FullPath));
                    changeNotifier.Enabled = true;
                }
            }
            finally
            {

            }
        }
        private void handleRenameEvent(object sender, RenamedEventArgs args)
        {
            try
            {
                lock (lockThis)
                {
                    changeNotifier.Enabled = false;
                    // Keeps both full paths so processChanges can match this rename to a create of
                    // its old path.
                    renameList.Add(new FSOPRenameVO(args.OldFullPath, args.FullPath));
                    changeNotifier.Enabled = true;
                }
            }
            finally
            {

            }
        }

        private void handleFileSystemChange(object sender, ElapsedEventArgs args)
        {
            // Disabling first makes the batch run once; a handler that arrives during processing
            // waits on lockThis and re-arms the timer afterwards.
            changeNotifier.Enabled = false;
            processChanges();

        }

        private void processChanges()
        {
            // Les llistes es modifiquen sota el mateix bloqueig que fan servir els esdeveniments
            lock (lockThis)
            {
                try
                {

                    // Each pass handles one case and removes the entries it used, looping until
                    // all four lists are empty. Creates come first, then deletes, renames and
                    // changes, so a save is sent only once nothing else is pending.
                    while (true)
                    {
                        FSOPCreateVO createItem = null;
                        FSOPDeleteVO deleteItem = null;

                        if (createList.Count > 0)
                        {
                            // A created .tmp file starts a temp-file cycle. Example: create
                            // C:\w\x.tmp, rename x.tmp to x.docx, delete x.docx. The rename's
                            // target x.docx leaves the delete list, and any .TMP create starting
                            // with it is removed together with its delete. The rename is dropped,
                            // and the x.tmp create and its delete go too. Change entries for
                            // x.docx stay queued to be saved.
                            if ((createItem = getFirsttmpCreateItem()) != null)
                            {
                                FSOPRenameVO renameItem = null;
                                if ((renameItem = getRenameItem(createItem.path)) != null)
                                {
                                    deleteItemFromDeleteList(renameItem.newPath);
                                    String nouPathRenameItem = null;
                                    nouPathRenameItem = deleteTMPItemFromCreateList(renameItem.newPath);
                                    deleteItemFromDeleteList(nouPathRenameItem);
                                    renameList.Remove(renameItem);
                                }
                                deleteItemFromCreateList(createItem.path);
                                deleteItemFromDeleteList(createItem.path);
                            }
                            else if ((createItem = createList[0]) != null && deleteList.Count > 0 && (deleteItem = getDeleteItemByName(System.IO.Path.GetFileName(createItem.path))) != null)
                            {
                                // Pairs by file name across folders, for example delete
                                // C:\w\a\f.txt with create C:\w\b\f.txt.
                                processarCanvisMoureFitxerCarpeta(deleteItem, createItem);
                            }
                            else
                            {
                                processarCanvisCrearFitxerCarpeta(createItem);
                            }
                        }
                        else if (deleteList.Count > 0)
                        {
                            processarCanvisEsborrarFitxerCarpeta();
                        }
                        else if (renameList.Count > 0)
                        {
                            processarCanvisRenombrarFitxerCarpeta();
                        }
                        else if (changeList.Count > 0)
                        {
                            Debug.Print("S'ha guardat un fitxerrrrr");
                            processarCanvisGuardar();
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Empties every list, so the next batch starts clean instead of failing on the
                    // same entry again; the current batch is lost.
                    clearDeleteList();
                    clearRenameList();
                    clearCreateList();
                    clearChangeList();
                    Funcions.capturarExcepcio(ex);
                }
            }
        }

        /// <summary>
        /// Removes the paired create and delete; matching and different paths end the same way.
        /// </summary>
        private void processarCanvisMoureFitxerCarpeta(FSOPDeleteVO deleteItem, FSOPCreateVO createItem)
        {
            try
            {

                if (deleteItem.path != createItem.path)
                {
                }
                else
                {
                }
                createList.Remove(createItem);
                deleteList.Remove(deleteItem);
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }
        /// <summary>
        /// Dropping the first change entry with the new file's path keeps a freshly written file
        /// from being sent as a save in the same batch.
        /// </summary>
        private void processarCanvisCrearFitxerCarpeta(FSOPCreateVO createItem)
        {
            try
            {
                createList.Remove(createItem);
                deleteItemFromChangeList(createItem.path);
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }
        /// <summary>
        /// Deletes left over after the create cases are all discarded together.
        /// </summary>
        private void processarCanvisEsborrarFitxerCarpeta()
        {
            try
            {
                clearDeleteList();
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }
        /// <summary>
        /// Renames not matched to a .tmp create are all discarded together.
        /// </summary>
        private void processarCanvisRenombrarFitxerCarpeta()
        {
            try
            {
                clearRenameList();
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
        }

        private void processarCanvisGuardar()
        {
            FSOPChangeVO changeItem = null;
            try
            {
                // Only the last queued change is sent, and earlier ones are dropped even for other
                // files: changes to a.txt then b.txt send only b.txt.
                changeItem = changeList[changeList.Count - 1];

                changeList.Clear();

                // A file opened from the explorer and saved in the temp folder goes back to the server.
                if (Constants.instanciaJalrotor != null)
                {
                    Constants.instanciaJalrotor.guardarFitxer(changeItem.path);
                }
            }
            catch (Exception ex)
            {
                Funcions.capturarExcepcio(ex);
            }
            // Also runs after an exception, so the list ends up empty in every outcome.
            changeList.Clear();
        }
        private void clearCreateList()
        {
            this.createList = null;
            this.createList = new List<FSOPCreateVO>();
        }
        private void clearChangeList()
        {
            this.changeList = null;
            this.changeList = new List<FSOPChangeVO>();
        }
        /// <summary>
        /// Removes only the first entry whose path matches exactly, with a case-sensitive compare;
        /// a null or empty path does nothing.
        /// </summary>
        private void deleteItemFromChangeList(String path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                FSOPChangeVO item = null;
                foreach (FSOPChangeVO itemToDelete in this.changeList)
                {
                    if (itemToDelete.path == path)
                    {
                        item = itemToDelete;
                        break;
                    }
                }
                if (item != null)
                    this.changeList.Remove(item);
            }
        }
        private void clearRenameList()
        {
            this.renameList = null;
            this.renameList = new List<FSOPRenameVO>();
        }
        private void clearDeleteList()
        {
            this.deleteList = null;
            this.deleteList = new List<FSOPDeleteVO>();
        }
        /// <summary>
        /// Returns the first create whose type is "file" and whose extension is exactly .tmp or
        /// .TMP, or null.
        /// </summary>
        private FSOPCreateVO getFirsttmpCreateItem()
        {
            foreach (FSOPCreateVO create in this.createList)
            {
                if (create.type == "file" && (Path.GetExtension(create.path) == ".tmp" || Path.GetExtension(create.path) == ".TMP"))
                    return create;
            }
            return null;
        }
        /// <summary>
        /// Compares file names only, ignoring the folder, case-sensitively; returns the first
        /// match.
        /// </summary>
        private FSOPDeleteVO getDeleteItemByName(String name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                foreach (FSOPDeleteVO delete in this.deleteList)
                {
                    String possibleName = Path.GetFileName(delete.path);
                    if (possibleName == name)
                        return delete;
                }
            }
            return null;
        }
        /// <summary>
        /// Exact, case-sensitive match on the rename's old path; returns the first match or null.
        /// </summary>
        private FSOPRenameVO getRenameItem(String oldPath)
        {
            if (!String.IsNullOrEmpty(oldPath))
            {
                foreach (FSOPRenameVO renameItem in this.renameList)
                {
                    if (renameItem.oldPath == oldPath)
                        return renameItem;
                }
            }
            return null;

        }
        /// <summary>
        /// Prefix match plus an extension of upper-case .TMP only: for C:\w\x.docx, C:\w\x.docx.TMP
        /// matches but C:\w\x.docx.tmp does not.
        /// </summary>
        private FSOPCreateVO getCreateTMPItem(String path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                foreach (FSOPCreateVO create in this.createList)
                {
                    if (create.path.StartsWith(path) && Path.GetExtension(create.path) == ".TMP")
                        return create;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the removed entry's path so the caller can also drop a delete of it; returns
        /// null when nothing matched, which deleteItemFromDeleteList ignores.
        /// </summary>
        private String deleteTMPItemFromCreateList(String path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                FSOPCreateVO item = this.getCreateTMPItem(path);
                if (item != null)
                {
                    this.createList.Remove(item);
                    return item.path;
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the entry first and removes it after the loop, because removing while enumerating
        /// the list would throw; only the first exact match goes.
        /// </summary>
        private void deleteItemFromCreateList(String path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                FSOPCreateVO item = null;
                foreach (FSOPCreateVO itemToDelete in this.createList)
                {
                    if (itemToDelete.path == path)
                    {
                        item = itemToDelete;
                        break;
                    }
                }
                if (item != null)
                    this.createList.Remove(item);
            }
        }

        /// <summary>
        /// Same search-then-remove as the create list, for the first delete with exactly this path.
        /// </summary>
        private void deleteItemFromDeleteList(String path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                FSOPDeleteVO item = null;
                foreach (FSOPDeleteVO itemToDelete in this.deleteList)
                {
                    if (itemToDelete.path == path)
                    {
                        item = itemToDelete;
                        break;
                    }
                }
                if (item != null)
                    this.deleteList.Remove(item);
            }
        }
    }
}
