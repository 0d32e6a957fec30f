/*
 * Row model for a legal document the user can tick. Command toggles IsChecked and then calls an
 * optional callback, while TextTappedCommand is supplied by the caller and stored as given.
 */
using System;
using System.Windows.Input;
using BaseTools.Core.Common;
using Elvinia.Tickets.Data.Models;

namespace Elvinia.Tickets.ViewModels.Common
{
    public class LegalDocumentViewModel : ObservableObject
    {
        #region Fields

        private bool _isChecked;

        #endregion

        #region Properties

        /// <summary>
        /// Goes through SetProperty, so PropertyChanged is raised when Command flips the value.
        /// </summary>
        public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }

        public string Name { get; }

        public DocumentType DocumentType {get;}

        public ICommand TextTappedCommand { get; }

        public ICommand Command { get; }

        #endregion



        #region Constructor

        /// <summary>
        /// name, documentType and textTappedCommand are stored as given; only onIsCheckedChanged
        /// may be omitted.
        /// </summary>
        public LegalDocumentViewModel(string name, DocumentType documentType, ICommand textTappedCommand, Action onIsCheckedChanged = null)
        {
            Name = name;
            DocumentType = documentType;
            TextTappedCommand = textTappedCommand;
            // IsChecked flips first, so onIsCheckedChanged sees the new state; the callback is optional.
            Command = new ActionCommand(() =>
            {
                IsChecked = !IsChecked;
                onIsCheckedChanged?.Invoke();
            });
        }

        #endregion
    }
}
