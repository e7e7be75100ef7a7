using System.Windows.Forms;

namespace CommentaryMaster
{
	/*	The program's message boxes. There is no user32 here, so MessageBox
		shows the Windows Forms MessageBox; hWnd and type are not used.
	*/

	public class Win32
	{
		public static int MessageBox( int hWnd, string text, string caption, uint type )
		{
			return (int)System.Windows.Forms.MessageBox.Show( text, caption );
		}
	}
}
