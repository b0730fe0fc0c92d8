/*
 * Supplies left and right image-rotation commands to the host framework and carries them out.
 * GetCommands issues commands tagged with this instance's GUIDs, and ExecuteCommand matches a
 * command back by those GUIDs and starts one thread per request. That thread builds a
 * transformation encoder parameter and hands it to the item's content provider, which does the
 * edit. The framework must be set before any command runs.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

using PicMeFramework;

namespace RotationProvider
{
	public class RotationProvider : ICommandProvider
	{
		#region ICommandProvider Members
		PicMeFramework.IFramework PicMeFramework.ICommandProvider.Framework
		{
			set { _framework = value; }
		}
		public System.Guid ProviderID
		{ get { return _providerID; } }

		public PicMeFramework.PicMeCommand[] GetCommands()
		{
			PicMeCommand rotateLeft = new PicMeCommand(_providerID, _rotateLeftID, "Rotate Left", 
				ViewMode.ItemBrowse, 
				new EditableField[] { EditableField.Image },
				new Bitmap(typeof(RotationProvider), "UI.FlipLeft.png"), "&Tools~Flip &Left");
			PicMeCommand rotateRight = new PicMeCommand(_providerID, _rotateRightID, "Rotate Right", 
				ViewMode.ItemBrowse, 
				new EditableField[] { EditableField.Image },
				new Bitmap(typeof(RotationProvider), "UI.FlipRight.png"), "&Tools~Flip &Right");
			return new PicMeCommand[] { rotateLeft, rotateRight };
		}

		public void ExecuteCommand(PicMeCommand command, PicMeFramework.ViewCollectionItem selectedItem)
		{
			bool left = false;
			// Commands whose ID is neither of the two issued here return without doing any work.
			if (command.CommandID != _rotateRightID && command.CommandID != _rotateLeftID)
				return;
			if (command.CommandID == _rotateLeftID)
				left = true;

			RotateObj ro = new RotateObj(selectedItem, left);
			// Rotation runs on its own thread, so ExecuteCommand returns at once and nothing waits
			// for the result.
			Thread t = new Thread(new ParameterizedThreadStart(RotateThread));
			t.Name = "Rotation Thread";
			t.Start(ro);
		}

		private void RotateThread(object rotateObj)
		{
			if (!(rotateObj is RotateObj))
				return;

			RotateObj ro = (RotateObj)rotateObj;
			System.Drawing.Imaging.Encoder enc = System.Drawing.Imaging.Encoder.Transformation;
			EncoderParameters ep = new EncoderParameters(1);
			EncoderParameter flip;
			// Left is expressed as 270 degrees clockwise, the same as 90 degrees counterclockwise.
			if (ro.left)
				flip = new EncoderParameter(enc, (long)EncoderValue.TransformRotate270);
			else
				flip = new EncoderParameter(enc, (long)EncoderValue.TransformRotate90);
			ep.Param[0] = flip;

			IContentProvider prov = _framework.GetContentProvider(ro.item.ProviderID);
			if (prov != null)
			{
				// The edit runs only when the provider accepts image edits for this item;
				// otherwise the request is dropped silently.
				if (prov.IsEditable(new EditableField[]{EditableField.Image}, ro.item))
					prov.Edit(EditableField.Image, ro.item, null, ep);
			}
			ep.Dispose();
		}

		#endregion


		PicMeFramework.IFramework _framework;
		/// <summary>
		/// New GUIDs are made per instance, so only commands from this same instance's GetCommands
		/// will match.
		/// </summary>
		Guid _providerID = Guid.NewGuid();
		Guid _rotateLeftID = Guid.NewGuid();
		Guid _rotateRightID = Guid.NewGuid();

		/// <summary>
		/// Bundles item and direction so both pass through the single object argument that
		/// ParameterizedThreadStart allows.
		/// </summary>
		struct RotateObj 
		{
			public RotateObj(PicMeFramework.ViewCollectionItem item, bool left)
			{
				this.item = item;
				this.left = left;
			}

			public PicMeFramework.ViewCollectionItem item;
			public bool left;
		}
	}
}
