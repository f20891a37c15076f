/*
 * Declares an empty form type with no controls or behaviour of its own.
 */
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class LockNotificationForm : Form
    {
    }
}
