/*
 * Describes a provider command: its owning provider and own Guid, its text, icon and menu command,
 * the view modes it applies to, and the fields it edits. Visibility changes are pushed to the
 * registered framework so the toolbar can be rebuilt for the current mode.
 */
using System;
using System.Drawing;

namespace PicMeFramework
{
    public enum EditableField
    {
        None = 0,
        Caption,
        Image
    }
    public class PicMeCommand
    {

        private IFramework _registeredFramework;

        public Guid ProviderID; 

        public Guid CommandID; 
        private bool _isVisible = true; 

        public bool LeftAligned = true;

        /// <summary>
        /// LeftAligned and visibility are not parameters here, so every new command starts
        /// left-aligned and visible.
        /// </summary>
        public PicMeCommand(Guid providerID, Guid commandID, string commandText, ViewMode viewModes, EditableField[] editableFields, Image commandIcon, string menuCommand)
        {
            ProviderID = providerID; 
            CommandID = commandID;
            CommandText = commandText;
            CommandIcon = commandIcon;
            this.EditableFields = editableFields;
            ViewModes = viewModes;
            MenuCommand = menuCommand;
        }

        public string CommandText;
        public Image CommandIcon;

        public ViewMode ViewModes;
        public EditableField[] EditableFields;
        public string MenuCommand;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            // The toolbar refresh runs only when the value actually changes and a framework has
            // been registered. It reads Viewer.CurrentView.Mode, so the viewer must have a current
            // view at that moment, or the setter throws.
            set
            {
                bool wasVisible = _isVisible;
                _isVisible = value;
                if (wasVisible != _isVisible)
                {
                    if (_registeredFramework != null)
                    {
                        _registeredFramework.ManageToolbar(_registeredFramework.Viewer.CurrentView.Mode);
                    }

                }
            }
        }
        /// <summary>
        /// Write-only property. Until it is set, visibility changes are stored but no toolbar
        /// refresh happens.
        /// </summary>
        public IFramework RegisteredFramework
        {
            set
            {
                _registeredFramework = value;
            }
        }
    }
}
