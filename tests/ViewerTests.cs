/*
 * Tests the order UI against a mocked order provider. OrderControl is built from a product list
 * and an existing order. Changing its count boxes must yield a new order and leave the original
 * untouched. OrderRenderer's private Click is reached by reflection to show that a single-product
 * order area ignores clicks.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Moq;
using PicMeFramework;
using PicMeViewer;
using PicMeViewer.UI;
using Xunit;

namespace PicMe.Tests
{
  public class ViewerTests
  {
    /// <summary>
    /// Names are the ID plus " Print", which the label assertion below relies on.
    /// </summary>
    static PrintProduct Product(string id, decimal price) { return new PrintProduct { ProductID = id, Name = id + " Print", Price = price }; }

    [Fact]
    public void OrderControlEditsACopyAndDropsZeroCounts()
    {
      PrintProduct[] products = { Product("4x6", 0.19m), Product("5x7", 0.99m), Product("8x10", 3.49m) };
      Mock<IOrderProvider> provider = new Mock<IOrderProvider>();
      provider.Setup(p => p.DefaultProducts).Returns(products);
      provider.Setup(p => p.CurrencyFormat).Returns("C");
      provider.Setup(p => p.Culture).Returns(CultureInfo.GetCultureInfo("en-US"));
      Mock<IFramework> framework = new Mock<IFramework>();
      framework.Setup(f => f.Viewer).Returns(new PicMeViewerControl());
      OrderRenderer renderer = new OrderRenderer(framework.Object, provider.Object);

      OrderItem original = new OrderItem();
      original.ProductQuantities.Add("4x6", 1);
      original.ProductQuantities.Add("5x7", 2);
      OrderControl control = new OrderControl();
      // The control gets the original order, whose XML is checked later to show it was not
      // changed.
      control.Init(renderer, products, original);

      // The label joins the name and the price, formatted with "C" in en-US, so 0.99 shows as
      // $0.99.
      Assert.Contains(control.Controls.OfType<Label>(), l => l.Text == "5x7 Print ($0.99)");
      // Each count box carries its product ID in Tag, which is how the right box is found.
      foreach (NumericUpDown count in control.Controls.OfType<NumericUpDown>())
      {
        if ((string)count.Tag == "5x7") count.Value = 0;
        if ((string)count.Tag == "8x10") count.Value = 3;
      }

      // The original still holds 4x6 = 1 and 5x7 = 2, so the edits went to a copy.
      Assert.Equal("<OrderItem ProductID='4x6' Quantity='1'  /><OrderItem ProductID='5x7' Quantity='2'  />", original.GetXML(null));
      // Setting 5x7 to 0 removed it from the copy, and setting 8x10 to 3 added it.
      Assert.Equal(new[] { "4x6", "8x10" }, control.OrderItem.ProductQuantities.Keys);
      Assert.Equal(3, control.OrderItem.ProductQuantities["8x10"]);
    }

    // With one product the order area shows nothing beside the photos, and a click there changes nothing
    [Fact]
    public void OrderClickWithOneProductHitsNothing()
    {
      Mock<IOrderProvider> provider = new Mock<IOrderProvider>();
      provider.Setup(p => p.DefaultProducts).Returns(new[] { Product("4x6", 0.19m) });
      PicMeViewerControl viewer = new PicMeViewerControl();
      Mock<IFramework> framework = new Mock<IFramework>();
      framework.Setup(f => f.Viewer).Returns(viewer);
      // Reading Handle creates the control's window, so the renderer gets a real handle.
      framework.Setup(f => f.MainWindowHandle).Returns(viewer.Handle);
      OrderRenderer renderer = new OrderRenderer(framework.Object, provider.Object);
      Mock<ViewCollection> stack = new Mock<ViewCollection>();
      stack.Setup(s => s.Items).Returns(new[] { new Mock<ViewCollectionItem>().Object });
      renderer.SelectedCollection = stack.Object;

      // Click is private, so it is called by reflection with a point and the two integers it
      // expects.
      typeof(OrderRenderer).GetMethod("Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(renderer, new object[] { new Point(150, 20), 0, 110 });
      // With one product nothing is hit, so the subtotal stays zero.
      Assert.Equal(0m, renderer.SubTotal);
    }
  }
}
