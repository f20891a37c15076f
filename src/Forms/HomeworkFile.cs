/*
 * A mutable record for one file in the homework list, holding its full path, byte size, last-write
 * time and an HRControlType status. It is stored as each ListViewItem's Tag and read back to
 * render that row.
 */
using System;

namespace StudentApplication.Forms
{
    public class HomeworkFile
    {
        private string path;
        private long size;
        private DateTime modified;
        private HRControlType status;

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public long Size
        {
            get { return size; }
            set { size = value; }
        }

        public DateTime Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        public HRControlType Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}
