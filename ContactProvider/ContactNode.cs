using System.Drawing;
using PicMeFramework;

namespace ContactProvider
{
	/// <summary>
	/// A contact or group in the tree; its name is drawn in bold while it has new content.
	/// </summary>
	class ContactNode : CustomDrawTreeNode
	{
		public ContactNode(string text, int imageIndex, int selectedImageIndex)
			: base(text, imageIndex, selectedImageIndex)
		{
		}

		public override bool CustomDrawText(Graphics g, Font defaultFont, Brush defaultBrush, Point startPoint)
		{
			User user = Tag as User;
			if (user == null || !user.NewContent)
				return false;
			using (Font bold = new Font(defaultFont, FontStyle.Bold))
				g.DrawString(Text, bold, defaultBrush, startPoint);
			return true;
		}
	}
}
