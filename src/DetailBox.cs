/*
 * A text box that holds an XmlDocument; setting one also shows its InnerText, and a null document
 * throws NullReferenceException.
 */
using System.Xml;

	internal sealed class DetailBox : EntryTextBox
	{
		#region Constructor
		public DetailBox()
		{
		}
		#endregion

		#region Internal Functions
		internal XmlDocument GetDocument()
		{
			return this.document;
		}

		internal void SetDocument(XmlDocument value)
		{
			this.document = value;
			this.Text = this.document.InnerText;
		}
		#endregion

		#region Private References
		private XmlDocument document;
		#endregion
	}
