/*
 * Lets a tree node hold a settable WinForms control as its logical parent.
 */
using System.Windows.Forms;

namespace CALRIRIX.Business.Dictionary.Interfaces
{
    public interface IControlTreeNode
    {
        Control LogicalParent { get; set; }
    }
}
