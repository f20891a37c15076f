using System;

namespace StudentApplication.Forms
{
    public class HomeworkFile
    {
        public string Path { get; set; }

        public long Size { get; set; }

        public DateTime Modified { get; set; }

        public HRControlType Status { get; set; }
    }
}
