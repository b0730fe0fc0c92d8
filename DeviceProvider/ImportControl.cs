/*
 * Shows a small prompt panel that offers to copy a view's photos to the computer, with options to
 * stack photos by day and to clear the device afterwards. The constructor adjusts the wording to
 * the view's removable drive. Ready switches the Copy button on or off from any thread. Copy sends
 * the collections of all groups to the framework's importer along with the clear flag, while
 * Cancel removes the panel from the framework's control panel.
 */
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PicMeUtils;
using PicMeFramework;
using Valdazo.Skins;

namespace DeviceProvider
{
	public class ImportControl : UserControl
	{
		private System.ComponentModel.IContainer components;
		private Label label1;
		private CheckBox checkBoxSortByDay;
		private CheckBox checkBoxClearDevice;
		private SkinButton buttonCopy;
		private SkinButton buttonCancel;

		public ImportControl(
			PicMeView view,
			IFramework framework)
		{
			InitializeComponent();

			_view = view;
			_framework = framework;
			// Copy stays disabled, showing "Please Wait...", until something calls Ready(true).
			Ready(false);

			// Only a RemovableMediaDevice tag changes the texts; any other tag, or null, keeps the
			// designer wording that mentions a camera.
			if (_view.Tag is RemovableMediaDevice)
			{
                RemovableMediaDevice rmd = _view.Tag as RemovableMediaDevice;

                if (rmd.DriveInfo.DriveType == DriveType.CDRom)
				{
					// These replacements rely on the word "camera" in the designer texts. If that
					// wording changes, the label silently keeps it.
					label1.Text = label1.Text.Replace("camera", "CD-ROM");
					// Unchecked as well as hidden, so Copy passes false and a CD is never asked to
					// be cleared.
					checkBoxClearDevice.Checked = false;
					checkBoxClearDevice.Visible = false;
				}
				else
				{
					label1.Text = label1.Text.Replace("camera", "device");
					checkBoxClearDevice.Text = checkBoxClearDevice.Text.Replace("camera", "device");
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.checkBoxSortByDay = new CheckBox();
			this.checkBoxClearDevice = new CheckBox();
			this.buttonCopy = new SkinButton();
			this.buttonCancel = new SkinButton();
			this.SuspendLayout();
			//
			// label1
			//
			this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label1.AutoSize = true;
			this.label1.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = Color.White;
			this.label1.Location = new Point(9, 3);
			this.label1.Name = "label1";
			this.label1.Size = new Size(405, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "Copy photos from the camera to this computer?";
			//
			// checkBoxSortByDay
			//
			this.checkBoxSortByDay.AutoSize = true;
			this.checkBoxSortByDay.Checked = true;
			this.checkBoxSortByDay.CheckState = CheckState.Checked;
			this.checkBoxSortByDay.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.checkBoxSortByDay.ForeColor = Color.White;
			this.checkBoxSortByDay.Location = new Point(13, 35);
			this.checkBoxSortByDay.Name = "checkBoxSortByDay";
			this.checkBoxSortByDay.Size = new Size(124, 17);
			this.checkBoxSortByDay.TabIndex = 1;
			this.checkBoxSortByDay.Text = "Stack Photos by day";
			this.checkBoxSortByDay.UseVisualStyleBackColor = true;
			this.checkBoxSortByDay.CheckedChanged += new System.EventHandler(this.checkBoxSortByDay_CheckedChanged);
			//
			// checkBoxClearDevice
			//
			this.checkBoxClearDevice.AutoSize = true;
			this.checkBoxClearDevice.Checked = true;
			this.checkBoxClearDevice.CheckState = CheckState.Checked;
			this.checkBoxClearDevice.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.checkBoxClearDevice.ForeColor = Color.White;
			this.checkBoxClearDevice.Location = new Point(145, 35);
			this.checkBoxClearDevice.Name = "checkBoxClearDevice";
			this.checkBoxClearDevice.Size = new Size(156, 17);
			this.checkBoxClearDevice.TabIndex = 2;
			this.checkBoxClearDevice.Text = "Clear camera after copying";
			this.checkBoxClearDevice.UseVisualStyleBackColor = true;
			this.checkBoxClearDevice.CheckedChanged += new System.EventHandler(this.checkBoxClearDevice_CheckedChanged);
			//
			// buttonCopy
			//
			this.buttonCopy.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonCopy.ForeColor = Color.Black;
			this.buttonCopy.Location = new Point(437, 31);
			this.buttonCopy.Name = "buttonCopy";
			this.buttonCopy.Size = new Size(75, 23);
			this.buttonCopy.TabIndex = 3;
			this.buttonCopy.Text = "Copy";
			this.buttonCopy.UseVisualStyleBackColor = true;
			this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
			//
			// buttonCancel
			//
			this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonCancel.ForeColor = Color.Black;
			this.buttonCancel.Location = new Point(518, 31);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			//
			// ImportControl
			//
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonCopy);
			this.Controls.Add(this.checkBoxClearDevice);
			this.Controls.Add(this.checkBoxSortByDay);
			this.Controls.Add(this.label1);
			this.Name = "ImportControl";
			this.Size = new Size(596, 63);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Matches Ready's signature so that Invoke can marshal the call with its single bool
		/// argument.
		/// </summary>
		delegate void ReadyDelegate(bool isReady);
		internal void Ready(bool isReady)
		{
			// Ready may be called from a non-UI thread, so the call is re-run on the UI thread,
			// which blocks the caller until it finishes.
			if (InvokeRequired)
				Invoke(new ReadyDelegate(Ready), new object[] { isReady });
			else if (isReady)
			{
				buttonCopy.Text = "Copy";
				buttonCopy.Enabled = true;
			}
			else
			{
				buttonCopy.Text = "Please Wait...";
				buttonCopy.Enabled = false;
			}
		}
		private PicMeView _view;
		private IFramework _framework;
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// The panel is detached first, and then the view's control panel is cleared with
			// ViewMode.None.
			_framework.PicMeControlPanel.Controls.Remove(this);
            _view.SetControlPanel(null, ViewMode.None);
		}

		public PicMeView View
		{
			get { return _view; }
		}

		private void checkBoxSortByDay_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_view != null)
			{
				// Every group must be a DeviceViewGroup, because the foreach casts each one and
				// throws for any other type.
				foreach (DeviceViewGroup group in _view.Groups)
                    group.StackByDate = checkBoxSortByDay.Checked;

                // Regrouping changes the layout, so the groups are repositioned at once.
                _framework.Viewer.RepositionGroupsOfView(_view, true);
			}
		}

		private void checkBoxClearDevice_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		private void buttonCopy_Click(object sender, System.EventArgs e)
		{
			List<ViewCollection> collections = new List<ViewCollection>();
			// Collections are flattened in group order into one list, so a view with no groups
			// passes an empty array.
			foreach (PicMeViewGroup group in _view.Groups)
				collections.AddRange(group.Collections);

			// The importer receives the flattened array, null as its second argument and the
			// checkbox state read at the moment of the click.
			_framework.ItemImporter.ImportCollections(collections.ToArray(), null, checkBoxClearDevice.Checked);
		}
	}
}
