/*
 * TextBox that filters typed characters against allowed and forbidden sets, can swap a rejected
 * letter's case when the other case is allowed, and checks the whole text against a regular
 * expression and lists of accepted or rejected values. KeyPressed decides for each key and may set
 * m_DoConversion; the next TextChanged reads and clears that flag and rewrites the character just
 * before the caret. Leaving the control runs ValidateText, which reports its outcome only through
 * events, so a host learns the result by subscribing to them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace WindAlarm
{
	/// <summary>
	/// MaskEdit: Masked Edit Control
	/// </summary>
	public class MaskEdit : TextBox
	{
		/// <summary> Represent regularexpression match </summary>
		[DefaultValue("")]
		public string Expression
		{
			get { return m_Expression; }
			set { m_Expression = value; }
		}
		/// <summary> Valid Chars, can't type others </summary>
		/// <see cref='InValidChars'/>
		[DefaultValue("")]
		public string ValidChars
		{
			get { return m_ValidChars; }
			set { m_ValidChars = value; }
		}
		/// <summary> InValid Chars, can't type itselves </summary>
		/// <see cref='ValidChars'/>
		[DefaultValue("")]
		public string InValidChars
		{
			get { return m_InValidChars; }
			set { m_InValidChars = value; }
		}
		[Editor("StringArrayEditor","UITypeEditor")]
		public string[] ValidItems
		{
			get { return m_ValidItems; }
			set { m_ValidItems = value; }
		}
		[Editor("StringArrayEditor","UITypeEditor")]
		public string[] InValidItems
		{
			get { return m_InValidItems; }
			set { m_InValidItems = value; }
		}
		public bool EmptyStringValid
		{
			get { return m_EmptyStringValid; }
			set { m_EmptyStringValid = value; }
		}
		/// <summary> 
		/// Automatically convert Upper to lower,or lower to upper<BR/>
		/// For example,user have typed CapsLock,if is true,Control will type auto alter to lower.
		/// </summary>
		public bool ConvertCase
		{
			get { return m_ConvertCase; }
			set { m_ConvertCase = value; }
		}
		public delegate void PressValidCharHandler(object sender,MaskEditPressCharEventArgs e);
		public delegate void PressInvalidCharHandler(object sender,MaskEditPressCharEventArgs e);
		public delegate void CaseConvertCharHandler(object sender,MaskEditPressCharEventArgs e);
		public event PressValidCharHandler PressValidChar;
		public event PressInvalidCharHandler PressInValidChar;
		/// <summary> when is raised,one character alter it's case.</summary>
		public event CaseConvertCharHandler CaseConvertChar;
		/// <seealso cref='ViolateExpression'/>
		public event EventHandler FullFillExpression;
		/// <seealso cref='FullFillExpression'/>
		public event EventHandler ViolateExpression;
		public event EventHandler EnterValidItem;
		public event EventHandler EnterInValidItem;
		private string m_Expression=string.Empty;
		/// <summary>
		/// Empty means every character is allowed apart from those in m_InValidChars.
		/// </summary>
		private string m_ValidChars=string.Empty;
		private string m_InValidChars=string.Empty;
		private string[] m_ValidItems=new string[0];
		private string[] m_InValidItems=new string[0];
		private bool m_EmptyStringValid=true;
		private bool m_ConvertCase=false;
		/// <summary>
		/// Set by KeyPressed when a key is let through only so that its case can be swapped;
		/// consumed and cleared by the next TextChange.
		/// </summary>
		private bool m_DoConversion;
		private System.ComponentModel.Container components = null;

		public MaskEdit()
		{
			InitializeComponent();
			Text="";
			Leave+=new EventHandler(LeaveControl);
			KeyPress+=new KeyPressEventHandler(KeyPressed);
			TextChanged+=new EventHandler(TextChange);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

		/// <summary>
		/// Pattern Match
		/// </summary>
		public Match Match()
		{
			// The pattern is built on each call, and an empty Expression matches any text. At most
			// one of the two events fires, and only if it has subscribers; the match is returned
			// either way.
			Regex reg=new Regex(m_Expression);
			Match ma=reg.Match(Text);
			if(ma.Success)
			{
				if(FullFillExpression!=null) {
					this.FullFillExpression(this,new EventArgs());
					return ma;
				}
			}
			else
			{
				if(this.ViolateExpression!=null) this.ViolateExpression(this,new EventArgs());
			}
			return ma;
		}

		/// <summary>
		/// Execute ImmediateValidate
		/// </summary>
		public void ValidateText()
		{
			// The pattern is checked unless the text is empty and empty text counts as valid; in
			// that case FullFillExpression is raised without matching.
			if(Text!="" || !m_EmptyStringValid)
			{
				this.Match();
			}
			else
			{
				if(FullFillExpression!=null) this.FullFillExpression(this,new EventArgs());
			}

			// check specail expect string
			if(Text!="")
			{
				bool foundvalid=false;
				bool foundinvalid=false;
				// Items are compared in full and case-sensitively.
				for(int i=0; i!=m_ValidItems.Length;i++)
				{
					if (m_ValidItems[i]==this.Text)
					{
						foundvalid=true;
						break;
					}
				}
				for(int i=0; i!=m_InValidItems.Length;i++)
				{
					if (m_InValidItems[i]==this.Text)
					{
						foundinvalid=true;
						break;
					}
				}

				if(foundvalid)
				{
					if(this.EnterValidItem!=null) EnterValidItem(this,null);
				}
				// A non-empty ValidItems list acts as a whitelist: with ValidItems {"yes","no"}
				// the text "maybe" raises EnterInValidItem. Text found in both lists raises both
				// events, the valid one first.
				if(foundinvalid || (m_ValidItems.Length!=0 && !foundvalid))
				{
					if(this.EnterInValidItem!=null) EnterInValidItem(this,null);
				}
			}
			else if (m_EmptyStringValid)
			{
				if(this.EnterValidItem!=null) EnterValidItem(this,null);
			}
		}

		private void LeaveControl(object sender,EventArgs e)
		{
			// Check if component already been cleaned up,so it can't raise events
			Control c=Parent;
			// Walks up to the owning form; while that form is being disposed, validation is
			// skipped so no events reach handlers on a closing form.
			while (!(c is Form) && c!=null)
			{
				c=c.Parent;
			}
			if(c is Form && ((Form)c).Disposing) return;

			ValidateText();
		}

		private void KeyPressed(object sender,KeyPressEventArgs e)
		{

			// Characters below 32 are control keys such as Backspace; they skip every check and
			// raise no event.
			if(e.KeyChar>=32)
			{
				if( m_InValidChars.IndexOf(e.KeyChar)!=-1 || (m_ValidChars!="" && m_ValidChars.IndexOf(e.KeyChar)==-1))
				{
					if(this.PressInValidChar!=null) PressInValidChar(this,new MaskEditPressCharEventArgs(e.KeyChar));
					// A rejected letter still goes through when its other case passes both
					// character sets. For example, with ValidChars "abc" and ConvertCase on,
					// typing 'A' raises PressInValidChar, but 'a' is allowed, so the key is not
					// handled and TextChange turns it into 'a'.
					if(m_ConvertCase && char.IsUpper(e.KeyChar))
					{
						if(m_InValidChars.IndexOf(char.ToLower(e.KeyChar))==-1 && 
							(m_ValidChars=="" || m_ValidChars.IndexOf(char.ToLower(e.KeyChar))!=-1))
						{
							m_DoConversion=true;	
							return;
						}
					}
					m_DoConversion=false;
					if(m_ConvertCase && char.IsLower(e.KeyChar))
					{
						if(m_InValidChars.IndexOf(char.ToUpper(e.KeyChar))==-1 && 
							(m_ValidChars=="" || m_ValidChars.IndexOf(char.ToUpper(e.KeyChar))!=-1))
						{
							m_DoConversion=true;	
							return;
						}
					}
					m_DoConversion=false;
					// Marking the key handled keeps it out of the text.
					e.Handled=true;
					return;
				}
			}
			if(e.KeyChar>=32)
			{
				if(this.PressValidChar!=null) PressValidChar(this,new MaskEditPressCharEventArgs(e.KeyChar));
			}
		}
		
		private void TextChange(object sender,EventArgs e)
		{
			// The flag is cleared first because the Text assignments below raise TextChanged
			// again, and that second call must not convert anything. The typed character sits just
			// left of the caret, so the caret is put back at SelPos afterwards.
			if(m_DoConversion)
			{
				m_DoConversion=false;
				int SelPos=this.SelectionStart;
				char ch=Text[SelPos-1];
				Text=this.Text.Remove(SelPos-1,1);
				if(char.IsUpper(ch))
					Text=this.Text.Insert(SelPos-1,char.ToLower(ch).ToString());
				else
					Text=this.Text.Insert(SelPos-1,char.ToUpper(ch).ToString());
				this.SelectionStart=SelPos;
				if(this.CaseConvertChar!=null) CaseConvertChar(sender,
					new MaskEditPressCharEventArgs(ch));
			}
		}
	}

	/// <summary>
	/// MaskEditPressCharEventArgs
	/// </summary>
	public class MaskEditPressCharEventArgs : EventArgs
	{
		private char m_Char ;
		public MaskEditPressCharEventArgs(char c)
		{
			this.m_Char=c;
		}
		public char Char
		{
			get {return m_Char;}
			set {m_Char=value;}
		}
	}
}
