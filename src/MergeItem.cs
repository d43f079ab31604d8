using System;
using System.IO;

public sealed partial class MergeForm
{
    /// <summary>
    /// The accessors of a collected entry, named as MergeForm calls them. Each dy overload sets
    /// the field of its argument's type.
    /// </summary>
    public sealed partial class MergeItem
    {
        public string dy() { return key; }
        public void dy(string value) { key = value; }
        public void dy(FileInfo value) { file = value; }
        public void dy(DateTime value) { created = value; }
        public void dy(int value) { pageCount = value; }
        public FileInfo fl() { return file; }
        public DateTime fj() { return created; }
        public int fk() { return pageCount; }

        public string dz() { return author; }
        public void dz(string value) { author = value; }
        public string ea() { return filePath; }
        public void ea(string value) { filePath = value; }
        public string eb() { return remark; }
        public void eb(string value) { remark = value; }

        /// <summary>
        /// Removes the entry's data file and the .ini file of the same base name beside it.
        /// </summary>
        public void fm()
        {
            new DocumentCollector.FrmMain.PrintJob { DataFile = file }.Delete();
        }
    }
}
