using System;
using System.Collections.Generic;
using System.Threading;

using PicMeFramework;

using WIA;

namespace LocalPrintProvider
{
  class PrintJob
  {
    public PrintJob()
    {
    }
  }

  public class LocalPrintProvider : ICommandProvider, IStatusProvider
  {
    #region Private Members

    private Guid _providerID = Guid.NewGuid();
    private Guid _printCommandID = Guid.NewGuid();

    private IFramework _framework = null;

    private string _printingAction = "Preparing to Print";

    private bool _isPrinting = false;
    private Thread _printingThread = null;

    #endregion

    #region ICommandProvider Members

    /// <summary>
    /// ID that uniquely identifies this Command Provider.
    /// </summary>
    Guid ICommandProvider.ProviderID
    {
      get { return _providerID; }
    }

    /// <summary>
    /// The PicMeFramework IFramework used to interface with the framework.
    /// </summary>
    IFramework ICommandProvider.Framework
    {
      set { _framework = value; }
    }

    /// <summary>
    /// Allows the Provider to add commands to the PicMeFramework.
    /// Called by the IFramework to get a list of commands from this provider.
    /// </summary>
    /// <returns>An array of PicMeCommand objects to be added to the PicMeFramework.</returns>
    PicMeCommand[] ICommandProvider.GetCommands()
    {
      // Offered only in single view, under the File menu.
      PicMeCommand printCommand = new PicMeCommand(_providerID, _printCommandID, null, ViewMode.ItemBrowse, null, null, "&File~&Print");
      return new PicMeCommand[] { printCommand };
    }

    /// <summary>
    /// Execute the specified command with the specified selected item.
    /// </summary>
    /// <param name="command">The PicMeCommand object that contains the command to execute.</param>
    /// <param name="selectedItem">The ViewCollectionItem that is currently selected.</param>
    void ICommandProvider.ExecuteCommand(PicMeCommand command, ViewCollectionItem selectedItem)
    {
      if (command.CommandID == _printCommandID)
      {
        if (_isPrinting)
        {
          System.Windows.Forms.MessageBox.Show(System.Windows.Forms.Control.FromHandle(_framework.MainWindowHandle), "A print job is already running. Please wait.");
          return;
        }
        _isPrinting = true;
        // Work runs on its own thread so the command returns at once and the status item can be
        // cancelled meanwhile.
        _printingThread = new Thread(PrintThread);
        _printingThread.Name = "Printing Thread";
        _printingThread.Start(selectedItem);
      }
    }

    private void PrintThread(object itemObj)
    {
      try
      {
        ViewCollectionItem item = (ViewCollectionItem)itemObj;
        ViewCollectionItem[] items = null;
        // The whole collection is printed only when it holds more than one item; otherwise, or
        // with no collection, just the selected item is sent.
        if (item.ParentCollection != null && item.ParentCollection.Items != null && item.ParentCollection.Items.Length > 1)
        {
          items = item.ParentCollection.Items;
        }
        else
        {
          items = new ViewCollectionItem[] { item };
        }

        // The status total is the item count, so one ActionsCompleted step per item brings it to
        // the end.
        _framework.StatusManager.AddStatusItems(this, _printingAction, items.Length);

        List<string> imageFiles = new List<string>(items.Length);

        foreach (ViewCollectionItem collItem in items)
        {
          IContentProvider contentProvider = _framework.GetContentProvider(collItem.ProviderID);
          if (contentProvider != null)
          {
            String file = contentProvider.GetFile(collItem);
            if (file != null)
            {
              // If it is the selected one, put it first, otherwise the next marked image to be printed
              // will show as the first image in the photo print wizard.
              if (item == collItem)
              {
                imageFiles.Insert(0, file);
              }
              else
              {
                imageFiles.Add(file);
              }
            }
          }
          // Progress advances for every item, even one with no content provider or no file, so the
          // count always reaches the total.
          _framework.StatusManager.ActionsCompleted(this, _printingAction, 1);
        }

        // If no file was gathered, no wizard opens, but the job still ends and the flag clears.
        if (imageFiles.Count > 0)
        {
          WIA.Vector itemFileCollection = new WIA.VectorClass();
          foreach (String file in imageFiles)
          {
            object boxedFile = file;
            // Add takes the item by ref as an object, so each path is boxed first.
            itemFileCollection.Add(ref boxedFile, 0);
          }

          CommonDialog commonDialog = new CommonDialogClass();
          object boxedFiles = itemFileCollection;
          commonDialog.ShowPhotoPrintingWizard(ref boxedFiles);
        }
        _isPrinting = false;
      }
      catch (Exception)
      {
        // keep the app from dying if the wizard throws a COMException; a status item left short
        // of its total is taken down
        _printingThread = null;
        _isPrinting = false;
        _framework.StatusManager.CancelAction(this, _printingAction);
      }
    }

    #endregion

    #region IStatusProvider Members

    /// <summary>
    /// Any cancelled action ends the running print thread and frees the provider for a new job.
    /// </summary>
    void IStatusProvider.CancelAction(string action)
    {
      if (_printingThread != null && _printingThread.IsAlive)
      {
        _printingThread.Abort();
      }
      _isPrinting = false;
    }

    #endregion
  }
}
