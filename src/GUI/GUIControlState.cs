using System.Windows.Forms;
using System.Collections.Generic;
using StdLib.IOFiles;

namespace StdLib.GUI
{
	/// <summary>
	/// GUIControlState object preserves the state of the collection of GUI controls
	/// of known types: RadioButton, CheckBox, NumericUpDown, ComboBox, TextBox
	/// so that later these controls can be restored to that preserved state.
	/// GUIControlState is initialized by the names enabling programmer to look up for the
	/// control by the assigned name later when restoring controls to the saved state.
	/// The state of the GUI control is reflected by GUIControlState object upon being added.
	/// Thus programmer can preserve the state of the GUI control that is then changed to something else.
	/// This object can be serialized and saved on disk, later read from disk and deserialized.
	/// Then it becomes possible to restore the state of the set of GUI controls of the program
	/// even when it is restarted after being shot down and being restarted again.
	/// </summary>
	public class GUIControlState
	{
		#region Data

		/// <summary>
		/// Keyed by caller-chosen names. Values hold copied control values rather than the
		/// controls, so the whole map can be serialized.
		/// </summary>
		private Dictionary<string,StateBase> m_oMapName2State;
		#endregion

		#region Methods

		/// <summary>
		/// Adds to the collection the specified control by the name. Throws an exception when fails
		/// </summary>
		public void Add(string sName, Control oControl)
		{
			if(string.IsNullOrWhiteSpace(sName)) throw new System.Exception("GUIControlState.Add() has invalid (null/empty) argument (item name).");
			if(oControl == null) throw new System.Exception("GUIControlState.Add() has invalid (null/empty) argument (GUI control is null).");

			// The state is captured now, and later changes to the control are not tracked.
			// Dictionary.Add throws on a duplicate name, so remove a name before reusing it.
			m_oMapName2State.Add(sName,StateBase.CreateObject(oControl));
		}

		public void Remove(string sName)
		{
			if(string.IsNullOrWhiteSpace(sName)) throw new System.Exception("GUIControlState.Remove() has invalid (null/empty) argument (item name).");

			// An unknown name is an error and is not silently ignored.
			if(! m_oMapName2State.Remove(sName)) throw new System.Exception("GUIControlState.Remove() failed: requested element is not in the collection.");
		}

		public void Clear()
		{
			m_oMapName2State.Clear();
		}

		/// <summary>
		/// Assigns the state of the specified GUI control to the item in collection by the name. Throws an exception when fails
		/// </summary>
		public void SetControl(string sName, Control oControl)
		{
			if(string.IsNullOrWhiteSpace(sName)) throw new System.Exception("GUIControlState.SetControl() has invalid (null/empty) argument (item name).");
			if(oControl == null) throw new System.Exception("GUIControlState.SetControl() has invalid (null/empty) argument (GUI control is null).");

			StateBase oStateBase;
			// The target only has to match the stored control type. It may be a different
			// instance, e.g. one recreated after a restart.
			if(! m_oMapName2State.TryGetValue(sName, out oStateBase)) throw new System.Exception("GUIControlState.SetControl() failed: requested element is not in the collection.");
			oStateBase.SetControl(oControl);
		}

		public void SaveToFile(string sFileName)
		{
			try
			{
				SerializerWrapper.Serialize(sFileName, m_oMapName2State);
			}
			catch(System.Exception E)
			{
				throw new System.Exception("Cannot save GUIControlState object to file due to: " + E.Message);
			}
		}
		#endregion

		#region Constructors
		public GUIControlState()
		{
			m_oMapName2State = new Dictionary<string,StateBase>();
		}
		public GUIControlState(string sFileName)
		{
			try
			{
				// The file must hold the dictionary written by SaveToFile. Other content fails
				// here and is reported with the same wrapping message.
				m_oMapName2State = (Dictionary<string,StateBase>)SerializerWrapper.DeSerialize(sFileName);
			}
			catch(System.Exception E)
			{
				throw new System.Exception("Cannot create (read from file) GUIControlState object due to: " + E.Message);
			}
		}

		#endregion

		#region Sub_Classes
		/// <summary>
		/// abstract state information class for GUIControlState containing the common method SetControl
		/// </summary>
		[System.Serializable]
		private abstract class StateBase
		{
			#region Methods

			/// <summary>
			/// Sets the control to the state contained. Throws an exception in case fails.
			/// </summary>
			public abstract void SetControl(Control oControl);
			#endregion

			#region Factory_Methods
			/// <summary>
			/// initializes State object for the specified control. Throws expection when fails
			/// </summary>
			public static StateBase CreateObject(Control oControl)
			{
				// Only these five types are handled. A RichTextBox is not a TextBox, so it reaches
				// the throw.
				if(oControl is RadioButton) return new StateRadioButton((RadioButton)oControl);
				if(oControl is CheckBox) return new StateCheckBox((CheckBox)oControl);
				if(oControl is NumericUpDown) return new StateNumericUpDown((NumericUpDown)oControl);
				if(oControl is TextBox) return new StateTextBox((TextBox)oControl);
				if(oControl is ComboBox) return new StateComboBox((ComboBox)oControl);
				throw new System.Exception("Failed to create StateBase: unhandled type of GUI Control encountered.");
			}

			#endregion
		}

		#region  GUI Controls state setter concrete classes

		/// <summary>
		/// Every state class must stay serializable and hold only serializable fields, because
		/// SaveToFile writes the whole dictionary.
		/// </summary>
		[System.Serializable]
		private class StateRadioButton : StateBase
		{
			#region Data
			private readonly bool m_bState;
			#endregion

			#region Methods

			public StateRadioButton(RadioButton oControl)
			{
				m_bState = oControl.Checked;
			}

			public override void SetControl(Control oControl)
			{
				if(oControl == null) throw new System.Exception("StateRadioButton.SetControl() has invalid (null/empty) argument (GUI control is null).");
				if(!(oControl is RadioButton)) throw new System.Exception("Programming Error: wrong argunet type in StateRadioButton.SetControl() method.");
				((RadioButton)oControl).Checked = m_bState;
			}
			#endregion
		}
		[System.Serializable]
		private class StateCheckBox : StateBase
		{
			#region Data
			private readonly CheckState m_eState;
			#endregion
	
			#region Methods

			public StateCheckBox(CheckBox oControl)
			{
				// CheckState is kept rather than Checked, so the Indeterminate state of
				// three-state boxes survives.
				m_eState = oControl.CheckState;
			}

			public override void SetControl(Control oControl)
			{
				if(oControl == null) throw new System.Exception("StateCheckBox.SetControl() has invalid (null/empty) argument (GUI control is null).");
				if(!(oControl is CheckBox)) throw new System.Exception("Programming Error: wrong argunet type in StateCheckBox.SetControl() method.");
				((CheckBox)oControl).CheckState = m_eState;
			}
			#endregion
		}

		[System.Serializable]
		private class StateNumericUpDown : StateBase
		{
			#region Data
			private readonly decimal m_dState;
			#endregion

			#region Methods

			public StateNumericUpDown(NumericUpDown oControl)
			{
				m_dState = oControl.Value;
			}

			/// <summary>
			/// Assigning Value throws ArgumentOutOfRangeException if the saved value lies outside
			/// the target's Minimum..Maximum.
			/// </summary>
			public override void SetControl(Control oControl)
			{
				if(oControl == null) throw new System.Exception("StateNumericUpDown.SetControl() has invalid (null/empty) argument (GUI control is null).");
				if(!(oControl is NumericUpDown)) throw new System.Exception("Programming Error: wrong argunet type in StateNumericUpDown.SetControl() method.");
				((NumericUpDown)oControl).Value = m_dState;
			}
			#endregion
		}

		[System.Serializable]
		private class StateTextBox : StateBase
		{	
			#region Data
			private readonly string m_sState;
			#endregion
			#region Methods

			public StateTextBox(TextBox oControl)
			{
				m_sState = oControl.Text;
			}

			public override void SetControl(Control oControl)
			{
				if(oControl == null) throw new System.Exception("StateTextBox.SetControl() has invalid (null/empty) argument (GUI control is null).");
				if(!(oControl is TextBox)) throw new System.Exception("Programming Error: wrong argunet type in StateTextBox.SetControl() method.");
				((TextBox)oControl).Text = m_sState;
			}
			#endregion
		}

		[System.Serializable]
		private class StateComboBox : StateBase
		{	
			#region Data
			private readonly string m_sState;
			#endregion
			#region Methods

			public StateComboBox(ComboBox oControl)
			{
				// Null means "nothing selected" and is used only for list-mode combos with no
				// selection or blank text. Editable combos keep their text even when blank, e.g.
				// "" stays "".
				m_sState = oControl.DropDownStyle==ComboBoxStyle.DropDownList && (oControl.SelectedIndex==-1 || string.IsNullOrWhiteSpace(oControl.Text)) ? null : oControl.Text;
			}

			public override void SetControl(Control oControl)
			{
				if(oControl == null) throw new System.Exception("StateComboBox.SetControl() has invalid (null/empty) argument (GUI control is null).");
				if(!(oControl is ComboBox)) throw new System.Exception("Programming Error: wrong argunet type in StateComboBox.SetControl() method.");

				ComboBox oCombo = ((ComboBox)oControl);
				// A blank non-null state can only come from an editable combo. A list-mode combo
				// cannot show it, so it is rejected here, while null passes and clears the
				// selection.
				if(oCombo.DropDownStyle==ComboBoxStyle.DropDownList && m_sState != null && string.IsNullOrWhiteSpace(m_sState)) throw new System.Exception("Cannot set the combo box (list mode) in StateComboBox.SetControl() because the set-state is empty or blank space(s) saved from non list mode combo box.");

				// Setting Text selects a matching item if there is one. The check that follows
				// covers text that did not stick or a selected item differing from the saved
				// string.
				oCombo.Text = m_sState;
				//if necessary add the saved entry to the list
				if(m_sState != null && (oCombo.Text != m_sState || (oCombo.SelectedIndex >=0 && m_sState != (string)oCombo.Items[oCombo.SelectedIndex]))) oCombo.SelectedIndex = oCombo.Items.Add(m_sState);

			}
			#endregion
		}
		#endregion
		#endregion
	}
}
