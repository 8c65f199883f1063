/*
 * One timetable file entry for display, with name, path, dates and flags. Only IsSelected raises
 * PropertyChanged, so a binding refreshes for selection changes alone; setting any other property
 * leaves bound views unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ActivateSoftware.Model
{
    public class TimetableFile : INotifyPropertyChanged
    {
        public string FileName { get; set; }

        public string FullFileName { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime PublishDate { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { 
                // Skipping an equal value means re-assigning the current selection raises no
                // event.
                if(value!=_isSelected)
                {
                    _isSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsPublished { get; set; }

        public bool IsExists { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, here IsSelected.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
