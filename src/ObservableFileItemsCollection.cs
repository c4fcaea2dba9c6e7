/*
 * A file item collection whose AddIfNotExist appends an item only when no existing item shares its
 * FilePath.
 */
namespace talnelor
{
    public class ObservableFileItemsCollection : AsyncObservableCollection<FileItem>
    {

        public void AddIfNotExist(FileItem newItem)
        {
            foreach (FileItem item in this)
            {
                if (item.FilePath == newItem.FilePath) { return; }
            }
            this.Add(newItem);
        }
    }
}
