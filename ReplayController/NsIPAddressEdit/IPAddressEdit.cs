using System.Linq;
using System.Net;
using System.Windows.Controls;

namespace NsIPAddressEdit
{
	/// <summary>
	/// An IPv4 address typed as four numbers.
	/// </summary>
	public partial class IPAddressEdit : UserControl
	{
		private TextBox[] parts;

		public IPAddressEdit()
		{
			this.InitializeComponent();
			parts = new TextBox[] { part1,part2,part3,part4 };
		}

		public void SetIPAddress(IPAddress address)
		{
			byte[] b = address.GetAddressBytes();
			for(int i=0; i<parts.Length; i++)
			{
				parts[i].Text = b[i].ToString();
			}
		}

		/// <summary>
		/// Returns the address as "a.b.c.d", or "" while any part is empty or not a number 0-255.
		/// </summary>
		public string GetIPAddress()
		{
			byte b;
			if (parts.Any(p => !byte.TryParse(p.Text.Trim(),out b)))
			{
				return "";
			}

			return string.Join(".",parts.Select(p => byte.Parse(p.Text.Trim()).ToString()).ToArray());
		}

		/// <summary>
		/// Puts the cursor in the first part that is empty or wrong, or in the first part when all
		/// are valid (the address as a whole was refused).
		/// </summary>
		public void FocusOnEmpty()
		{
			byte b;
			TextBox p = parts.FirstOrDefault(t => !byte.TryParse(t.Text.Trim(),out b)) ?? parts[0];
			p.Focus();
			p.SelectAll();
		}
	}
}
