namespace lantara.datamngr
{
	/// <summary>
	/// A combo box entry: the list shows Text, the code reads Value.
	/// </summary>
	public class ComboItem
	{
		public string Text;
		public object Value;

		public ComboItem(string text, object value)
		{
			Text = text;
			Value = value;
		}
		public override string ToString()
		{
			return Text;
		}
	}
}
