using System;
using System.IO;

public sealed partial class MergeForm
{
    /// <summary>
    /// The accessors of a collected entry, each a get and set pair of one name, as MergeForm calls
    /// them.
    /// </summary>
    public sealed partial class MergeItem
    {
        public string Key() { return key; }
        public void Key(string value) { key = value; }
        public FileInfo DataFile() { return dataFile; }
        public void DataFile(FileInfo value) { dataFile = value; }
        public DateTime Created() { return created; }
        public void Created(DateTime value) { created = value; }
        public int PageCount() { return pageCount; }
        public void PageCount(int value) { pageCount = value; }

        public string DocumentName() { return documentName; }
        public void DocumentName(string value) { documentName = value; }
        public string Email() { return email; }
        public void Email(string value) { email = value; }
        public string Remark() { return remark; }
        public void Remark(string value) { remark = value; }

        /// <summary>
        /// Removes the entry's data file and the .ini file of the same base name beside it.
        /// </summary>
        public void Delete()
        {
            new DocumentCollector.FrmMain.PrintJob { DataFile = dataFile }.Delete();
        }
    }
}
