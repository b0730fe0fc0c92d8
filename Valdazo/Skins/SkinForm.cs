namespace Valdazo.Skins
{
  using System.Windows.Forms;

  /// <summary>
  /// The base of the skinned dialogs.
  /// </summary>
  public class SkinForm : Form
  {
  }
}
