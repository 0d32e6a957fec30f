using System;
using System.Linq;
using BaseTools.Core.Common;

namespace Elvinia.Tickets.ViewModels.Common
{
    /// <summary>
    /// Counts nested selection changes per kind and raises SelectionChangeFinished once every
    /// kind's count is back to zero, so handlers run after the outermost change ends.
    /// </summary>
    internal class SelectionChangeTracker
    {
        #region Fields & props
        public int[] _flagCounts;
        private readonly SelectionChangeKind[] AllKinds;
        #endregion

        #region Events
        public event EventHandler SelectionChangeFinished;
        #endregion

        #region Constructor
        public SelectionChangeTracker()
        {
            // The enum values are used directly as array indexes, so each value must lie in
            // 0..Length-1; a value outside that range throws on Change.
            AllKinds = (SelectionChangeKind[])Enum.GetValues(typeof(SelectionChangeKind));
            _flagCounts = new int[AllKinds.Length];
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Creates new instance of Releaser class that is wrapped in using block when
        /// user wants to change selection
        /// </summary>
        /// <returns></returns>
        public Releaser Change(SelectionChangeKind kind)
        {
            // Each call adds one to the count and each disposed Releaser takes one away, so nested
            // changes of the same kind stack, e.g. two Change calls need two disposals before
            // IsChanging is false.
            int flagIndex = (int)kind;
            _flagCounts[flagIndex]++;
            return new Releaser()
            {
                OnDisposeAction = (releaser) =>
                {
                    _flagCounts[flagIndex]--;
                    NotifySelectionChanges();
                }
            };
        }

        /// <summary>
        /// Creates new instance of Releaser class that is wrapped in using block when
        /// user wants to change selection of more than one item
        /// </summary>
        /// <returns></returns>
        public Releaser ChangeAll()
        {
            // Raises every kind by one, so a ChangeAll nested inside any other change ends only
            // when all releasers are disposed.
            return Change(AllKinds);
        }

        /// <summary>
        /// Creates new instance of Releaser class that is wrapped in using block when
        /// user wants to change selection of more than one item
        /// </summary>
        /// <returns></returns>
        public Releaser Change(SelectionChangeKind[] kinds)
        {
            // A kind listed twice is counted twice and released twice, so the counts stay
            // balanced.
            foreach (var kind in kinds)
            {
                _flagCounts[(int)kind]++;
            }
            return new Releaser()
            {
                OnDisposeAction = (releaser) =>
                {
                    foreach (var kind in kinds)
                    {
                        _flagCounts[(int)kind]--;
                    }
                    NotifySelectionChanges();
                }
            };
        }

        /// <summary>
        /// Call to check if selection is being changed for a specific selection kind 
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        public bool IsChanging(SelectionChangeKind kind)
        {
            return _flagCounts[(int) kind] > 0;
        }
        #endregion

        #region Private methods
        private void NotifySelectionChanges()
        {
            // The event fires only when no kind is still in progress; an empty kinds array still
            // checks and can raise it.
            bool isInAnySelectionChange = _flagCounts.Any((i) => i > 0);
            if (!isInAnySelectionChange)
            {
                SelectionChangeFinished?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
