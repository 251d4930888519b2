/*
 * Declares handler delegates for L2 messages and for side-change events.
 */
using System.Windows.Forms;
using CALRIRIX.GeneralFunctionLibrary;


namespace CALRIRIX.Business
{
    public delegate void L2MsgHandler( IL2Message args );

    public delegate void SideChangedDel( object sender, SideChangedEventArgs e );
}
