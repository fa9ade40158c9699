/*
 * Gives a list an undo scope. The constructor keeps clones of every item and, when the list is
 * also an IEditableObject, calls BeginEdit. Commit marks it done and calls EndEdit, while Rollback
 * refills the same list object from fresh clones and calls CancelEdit.
 */
namespace Broadcast.AddIn.Common {
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.ComponentModel;
	using JetBrains.Annotations;
	using AddIn;
	
	public class TransactionList<T> : IDisposable where T : ICloneable<T> {
		[NotNull]
		private List<T> _current;
		
		private List<T> _backup;

		private IEditableObject _properties;
		
		public Boolean Completed { get; private set; } = false;

		public TransactionList([NotNull] List<T> colletion) {
			_current     = colletion;
			_backup      = new List<T>();

			foreach (T item in _current)
				_backup.Add(item.Clone());

			_properties = colletion as IEditableObject;

			if (_properties != null)
				_properties.BeginEdit();
		}

		public void Rollback() {
			_current.Clear();
			// Rollback puts fresh clones back, so later edits to them leave the backup unchanged.
			foreach (T item in _backup)
				_current.Add(item.Clone());

			if (_properties != null)
				_properties.CancelEdit();
		}

		public void Commit() {
			Completed = true;

			if (_properties != null)
				_properties.EndEdit();
		}

		public void Dispose() {
			// Disposing without Commit reverts the list, so a using block undoes all edits unless
			// Commit ran first.
			if (!Completed && _current != null)
				Rollback();

			_backup      = null;
			_current     = null;
		}
	}
}
