/*
 * Shows logged messages in a list with a category drop-down and a severity filter, and hosts that
 * list in a tool window that routes command-bar commands to it. OutputView listens to Logger add
 * and remove events. An added message that passes FilterMessage either switches the selected
 * category, which rebuilds the list through SelectedIndexChanged, or is appended by AddMessage.
 * AddMessage folds a message equal to the last row into that row with a "[n]" counter, and
 * scrolling to new rows is throttled to 500 ms windows. Each row keeps its LogMessage in Tag, and
 * duplicate folding, removal and activation all read it. OutputViewWindow maps command IDs to view
 * methods for both execution and enable/check state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using ValleTia.StudioAppFramework;

using RobotStudio.API.Internal;
using MainResource = RobotStudio.MainResource;
using Images = RobotStudio.Images;

namespace ValleTia.OutputWindow
{
	/// <summary>
	/// Summary description for OutputView.
	/// </summary>    
	[DesignTimeVisible(false)]
	public class OutputView : UserControl
	{
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.ImageList imageList;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ToolTip toolTip;
		private ComboBox comboBox1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Severity filter that FilterMessage applies both to incoming messages and to rebuilds;
		/// set it through ActiveFilter so the list is rebuilt.
		/// </summary>
		private FilterType _filter;
		/// <summary>
		/// Latest row index requested for scrolling; calls made while a delay is pending overwrite
		/// it, so the trailing scroll goes to the newest row.
		/// </summary>
		private int _targetIndex;
		/// <summary>
		/// Non-null while a 500 ms scroll window is open; EnsureVisibleRateLimited uses it as its
		/// gate.
		/// </summary>
		private Task ScrollDelayTask;
		private System.Resources.ResourceManager m_resourceManager = new System.Resources.ResourceManager( "RobotStudio.OutputWindow.OutputWindowRes", System.Reflection.Assembly.GetExecutingAssembly() );

		public OutputView()
		{  
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			WinFormsUtils.ScaleColumns( listView );

			if( ThemeManager.ThemeIsAero ) {
                this.comboBox1.Top += 3;
            }

            this.BackColor = System.Drawing.SystemColors.Control;
            this.listView.HideSelection = false;

			InitIconImages();			
            comboBox1.Width = DpiSupport.Adjust( comboBox1.Width, 1.0f );                        
            // Setting SelectedIndex raises SelectedIndexChanged, which is wired in
            // InitializeComponent, so this already fills the list with messages logged before the
            // Logger events below are subscribed.
            comboBox1.Items.Add( MainResource.ALL_MESSAGES );
			comboBox1.SelectedIndex = 0;

			Logger.LogMessageAdded += new LogMessageAddedEventHandler(Logger_LogMessageAdded);
			Logger.LogMessageRemoved += new LogMessageRemovedEventHandler(Logger_LogMessageRemoved);
            listView.KeyUp += new KeyEventHandler( this.listView_KeyUp );

            // Places the drop-down just right of the first column header's caption, measured in
            // the control's font.
            using( Graphics g = this.CreateGraphics() )
            {
                SizeF size = g.MeasureString( this.columnHeader1.Text, this.Font );
                this.comboBox1.Left = size.ToSize().Width;
            }

            ValleTia.GUISupport.Services.SetDoubleBuffer( this.listView, true );
        }

		/// <summary>
		/// Counts rows currently shown after category and severity filtering and duplicate folding,
		/// not the messages held by the logger.
		/// </summary>
		public int Count 
		{
			get{ return listView.Items.Count; }
		}

		/// <summary>
		/// Assigning always rebuilds the list, even when the value is unchanged.
		/// </summary>
		public FilterType ActiveFilter 
		{
			get{ return _filter; }
			set
			{
				_filter = value;
				RefreshLoggedMessages();
			}
		}

		public int NumberOfSelectedItems
		{
			get { return listView.SelectedItems.Count; }
		}


		/// <summary>
		/// Reverse lookup from the displayed caption to its category key by linear scan; null when
		/// no caption matches the selection and then means all categories. If two keys share a
		/// caption, the first one enumerated wins. The setter ignores null and keys without a
		/// caption.
		/// </summary>
		private string SelectedCategory 
		{
			get
			{
				foreach( string key in Logger.CategoryCaptions.Keys )
				{
					if( Logger.CategoryCaptions[ key ] == comboBox1.SelectedItem as string )
					{
						return key;
					}
				}
				return null;
			}
			set
			{
				string caption;
				if( value != null && Logger.CategoryCaptions.TryGetValue( value, out caption ) )
				{
					// Assigning SelectedItem raises SelectedIndexChanged, which rebuilds the whole
					// list for the new category. A caption the drop-down has not listed yet is
					// added first, or the assignment would not find it.
					if( !comboBox1.Items.Contains( caption ) ) {
						comboBox1.Items.Add( caption );
					}
					comboBox1.SelectedItem = caption;
				} 
			}
		}

		/// <summary>
		/// Insertion order fixes the indexes GetIconIndex returns: 0 error, 1 information, 2
		/// warning.
		/// </summary>
		private void InitIconImages()
		{						
			imageList.ImageSize = DpiSupport.SmallImageSize;
            imageList.Images.Add(Images.Error);
			imageList.Images.Add(Images.Information);
			imageList.Images.Add(Images.Warning);
		}

		/// <summary>
		/// Appends a row, or folds an equal message into the last row. Worked example: last row
		/// "Saved", same message again gives "Saved [2]". Next time the text between the last '['
		/// and the trailing ']' parses to 2, so the counter becomes 3 and the text is cut at '[' to
		/// give "Saved [3]", keeping the space. Non-numeric bracket text fails to parse, leaves the
		/// counter at 0 and appends " [2]".
		/// </summary>
		private void AddMessage( LogMessage message )
		{
			int count = listView.Items.Count;
			ListViewItem previousItem = count > 0 ? listView.Items[ count - 1 ] : null;
			// Only the last row is compared, so equal messages separated by another message stay
			// on separate rows.
			if (previousItem != null && message.Equals( previousItem.Tag )) {
				int messageCount = 0;
				int fromIndex = previousItem.Text.LastIndexOf( '[' );
				int toIndex = previousItem.Text.LastIndexOf( ']' );
				if( fromIndex != -1 && toIndex == previousItem.Text.Length - 1 ){
					try {
						String n = previousItem.Text.Substring( fromIndex + 1, toIndex - fromIndex - 1 );
						messageCount = Convert.ToInt32( n ) + 1;
					} catch( Exception ) { }
				}					
				if (messageCount == 0) {
					previousItem.Text = previousItem.Text + " [2]";
				} else {
					previousItem.Text = previousItem.Text.Substring( 0, fromIndex ) + "[" + messageCount + "]";
				}					
				// The folded row takes the newest timestamp and message instance. RemoveMessage
				// compares Tag by reference, so it only finds this row through the latest
				// instance.
				previousItem.SubItems[ 1 ].Text = message.TimeStamp.ToString();
				previousItem.Tag = message;				

				EnsureVisibleRateLimited( count - 1 );

				return;
			}
			ListViewItem item = new ListViewItem( message.Text, GetIconIndex( message ) );            
			item.Tag = message;
			item.SubItems.Add( message.TimeStamp.ToString() );
			string categoryCaption = null;
			// The category column shows the registered caption, or the raw category key when there
			// is none.
			Logger.CategoryCaptions.TryGetValue(message.Category, out categoryCaption);
			item.SubItems.Add(categoryCaption ?? message.Category);
			listView.Items.Add( item );

			// count was read before the add, so it is the new row's index.
			EnsureVisibleRateLimited( count );
		}
		
		/// <summary>
		/// The first call scrolls at once and opens a 500 ms window. Later calls in that window
		/// only record _targetIndex. When the window ends, a changed target is scrolled to once,
		/// provided it still exists after a possible clear. Example: rows 10, 11 and 12 arrive
		/// within 500 ms, giving a scroll to 10 at once and to 12 after the delay. The await
		/// resumes on the UI thread through the WinForms synchronization context.
		/// </summary>
		private async void EnsureVisibleRateLimited(int index) {
			// Scrolling to a specific item is really slow with a lot of log messages, so we rate limit it.
			_targetIndex = index;
			if (ScrollDelayTask == null)
			{
				listView.EnsureVisible(_targetIndex);
				var oldIndex = _targetIndex;
				await (ScrollDelayTask = Task.Delay(500));
				if (oldIndex != _targetIndex && listView.Items.Count > _targetIndex)
					listView.EnsureVisible(_targetIndex);
				ScrollDelayTask = null;
			}
		}

		/// <summary>
		/// Removes the first row whose Tag is this exact instance. If the message was folded into a
		/// later duplicate, no row matches and nothing changes.
		/// </summary>
		private void RemoveMessage( LogMessage msg )
		{
			foreach (ListViewItem item in listView.Items ) {
				if( item.Tag == msg )
				{
					listView.Items.Remove( item );
					break;
				}
			}
		}

		private int GetIconIndex(LogMessage message)
		{
			int imageIndex;
			switch(message.Severity)
			{
				case LogMessageSeverity.Error:
					imageIndex = 0;
					break;
                case LogMessageSeverity.Information:
					imageIndex = 1;
					break;
				case LogMessageSeverity.Warning:
					imageIndex = 2;
					break;
				// Any other severity uses the information icon.
				default:
					imageIndex = 1;
					break;
			}
			return imageIndex;			
		}

		/// <summary>
		/// Repainting is suspended while the list is cleared and refilled. The refill goes through
		/// AddMessage, so adjacent duplicates fold again.
		/// </summary>
		private void RefreshLoggedMessages()
		{
			listView.BeginUpdate();
			listView.Items.Clear();
                foreach (LogMessage message in GetLoggedMessagesFiltered(SelectedCategory))
                {
                    AddMessage(message);
                }                
			listView.EndUpdate();
		}

		/// <summary>
		/// Gets all logged messages considering any selected category and/or filter information.
		/// </summary>
		/// <returns>Filtered messages.</returns>
		private System.Collections.Generic.IEnumerable<LogMessage> GetLoggedMessagesFiltered(string category)
		{
            // A null category means messages of every category.
            var all = category == null ? Logger.GetMessages() : Logger.GetMessages(category);
            return all.Where(FilterMessage);
        }

		/// <summary>
		/// With NoFilter everything passes. Information passes only under the Information filter,
		/// and Warning under Warning or WarningAndErrors. Any other severity is treated as an error
		/// and passes under Errors or WarningAndErrors.
		/// </summary>
		private bool FilterMessage(LogMessage msg) 
		{
			if(_filter == FilterType.NoFilter)
				return true;
			if(msg.Severity == LogMessageSeverity.Information)
				return _filter==FilterType.Information;
			if(msg.Severity == LogMessageSeverity.Warning)
				return _filter==FilterType.Warning || _filter == FilterType.WarningAndErrors;
			return _filter== FilterType.Errors || _filter == FilterType.WarningAndErrors;
		}

		/// <summary>
		/// Each selected row becomes its non-empty cells, each followed by a tab, then a newline.
		/// Because empty cells are skipped, later values move left: a row without a category
		/// caption yields "text\ttime\t".
		/// </summary>
		private string GetSelectedItemsFormatted()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();			
			foreach( ListViewItem item in listView.SelectedItems ){				
				foreach( ListViewItem.ListViewSubItem subitem in item.SubItems ){
					if( subitem.Text.Length > 0 ){
						sb.Append( subitem.Text );
						sb.Append( "\t" );
					}
				}
				sb.Append( Environment.NewLine );
			}
			return sb.ToString();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( OutputView ) );
            this.listView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList( this.components );
            this.toolTip = new System.Windows.Forms.ToolTip( this.components );
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // listView
            // 
            resources.ApplyResources( this.listView, "listView" );
            this.listView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3} );
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.LargeImageList = this.imageList;
            this.listView.Name = "listView";
            this.listView.SmallImageList = this.imageList;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ItemActivate += new System.EventHandler( this.listView_ItemActivate );
            this.listView.MouseUp += new System.Windows.Forms.MouseEventHandler( this.listView_MouseUp );
            this.listView.MouseMove += new System.Windows.Forms.MouseEventHandler( this.listView_MouseMove );
            this.listView.MouseDown += new System.Windows.Forms.MouseEventHandler( this.listView_MouseDown );
            // 
            // columnHeader1
            // 
            resources.ApplyResources( this.columnHeader1, "columnHeader1" );
            // 
            // columnHeader2
            // 
            resources.ApplyResources( this.columnHeader2, "columnHeader2" );
            // 
            // columnHeader3
            // 
            resources.ApplyResources( this.columnHeader3, "columnHeader3" );
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources( this.imageList, "imageList" );
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // comboBox1
            // 
            this.comboBox1.BackColor = System.Drawing.SystemColors.Control;
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources( this.comboBox1, "comboBox1" );
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler( this.comboBox1_SelectedIndexChanged );
            this.comboBox1.DropDown += new System.EventHandler( this.comboBox1_DropDown );
            // 
            // OutputView
            // 
            this.Controls.Add( this.comboBox1 );
            this.Controls.Add( this.listView );
            this.Name = "OutputView";
            resources.ApplyResources( this, "$this" );
            this.ResumeLayout( false );

		}
		#endregion

		/// <summary>
		/// Saves only the selected rows. The directory is remembered under "OutputView" before
		/// writing, even if the write then fails; any write exception shows the generic file error.
		/// </summary>
		public void SaveToFile()
		{
			String strToSave = GetSelectedItemsFormatted();
			var sfd = new ShellSaveFileDialog
			{
				DefaultExt = "txt",
				InitialDirectory = AppConfiguration.GetLastUsedPath("OutputView"),
			};
			sfd.SetFilter( MainResource.TEXT_FILES_FILTER );
			sfd.AddPlaces( AppConfiguration.UserProjectDirectory );

			if( sfd.ShowDialog( this ) == DialogResult.OK ) {
				AppConfiguration.SetLastUsedPath( "OutputView", System.IO.Path.GetDirectoryName( sfd.FileName ) );
				try {
					using(System.IO.StreamWriter sw = new System.IO.StreamWriter( sfd.FileName ) ){
						sw.Write( strToSave );
					}
				} catch  {
					ShellTaskDialog.ShowErrorMessage( MainResource.FILE_ERROR );
				}
			}
		}

		public void CopyToClipboard()
		{
			String strToCopy = GetSelectedItemsFormatted();
			Clipboard.SetDataObject( strToCopy );
		}

		/// <summary>
		/// Clears the logger's stored messages too, so a later refresh or filter change does not
		/// bring them back.
		/// </summary>
		public void Clear()
		{
			Logger.Clear();
			listView.Items.Clear();
		}

		public void SelectAll()
		{
			listView.BeginUpdate();
			foreach( ListViewItem item in this.listView.Items )
			{
                item.Selected = true;
			}
			listView.EndUpdate();
		}

		/// <summary>
		/// Messages rejected by the current severity filter are not shown now and only appear after
		/// a rebuild under a filter that accepts them. A message from another category switches the
		/// drop-down to that category instead of being appended, and the switch rebuilds the list
		/// from the logger.
		/// </summary>
		void Logger_LogMessageAdded(object sender, LogMessageAddedEventArgs e)
		{
			if(FilterMessage(e.Message))
			{
				if(SelectedCategory != null && SelectedCategory != e.Message.Category)
				{
					this.SelectedCategory = e.Message.Category;
				} 
				else 
				{
					AddMessage(e.Message);					
				}
                // Brings the tool window's tab forward when the event asks for it, or for errors
                // when the ActivateOnError option is set.
                if (e.BringToFront || (e.Message.Severity == LogMessageSeverity.Error && (bool)Options.GetValue("RobotStudio", "OutputWindow.ActivateOnError")))
				{
					ToolWindow window = UIEnvironment.Windows[this] as ToolWindow;
					if(window != null)
					{
						window.ActiveTab = true;
					}
				}
				// The status bar shows every message that passed the filter, including those that
				// caused a category switch.
				UIEnvironment.StatusBar.Text = e.Message.Text; 
			}
		}

		void Logger_LogMessageRemoved(object sender, LogMessageRemovedEventArgs e)
		{
			RemoveMessage(e.Message);			
		}

		private void listView_ItemActivate(object sender, EventArgs e)
		{
			ActivateSelectedItem();
		}

        private void listView_MouseDown(object sender, MouseEventArgs e)
        {
        }

		/// <summary>
		/// True only for exactly one selected row whose message reports CanActivate; the command UI
		/// uses this to enable activation.
		/// </summary>
		public bool CanActivateSelectedItem() {
			if( listView.SelectedItems.Count == 1 ) {
				LogMessage message = listView.SelectedItems[ 0 ].Tag as LogMessage;
				return message != null && message.CanActivate;
			}
			return false;
		}

		/// <summary>
		/// Requires exactly one selected row but does not consult CanActivate; Enter and
		/// ItemActivate reach it directly.
		/// </summary>
		public void ActivateSelectedItem()
		{
            if (listView.SelectedItems.Count == 1)
            {
                ListViewItem item = listView.SelectedItems[0];
                LogMessage message = item.Tag as LogMessage;
                if (message != null)
                {
                    Logger.ActivateMessage(this, message);
                }
            }
		}

		private void listView_MouseUp(object sender, MouseEventArgs e)
		{
            if (e.Button == MouseButtons.Right)
            {
                // The control's type is passed as the selection type for UIEnvironment's context
                // menu.
                object[] types = new Object[] { this.GetType() };
                // Convert point to screen coordinates
                Point loc = new Point(e.X, e.Y);
                Point p = PointToScreen(loc);
                ShowContextMenu(types, p);
            }
		}

		/// <summary>
		/// The Apps key places the menu 30 px in from the left and below the first selected row
		/// after the top visible row. The loop runs downward from the end, so its last assignment
		/// is the smallest such index. Example: top row 5, selected rows 8 and 12, so bottomIndex
		/// ends at 8 and Y = list top + 3h + 2h. With nothing selected the menu goes 10 px below
		/// the list top.
		/// </summary>
		private void listView_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.KeyData == Keys.Apps)
			{
				Point location = listView.Location;
				location.X = location.X + 30;
				if( listView.SelectedItems.Count > 0 ) {
					ListViewItem firstItem = listView.TopItem;
					int topIndex = firstItem.Index;
					int bottomIndex = firstItem.Index;
					for(int i = listView.Items.Count - 1; i > topIndex; i--) {
						if( listView.SelectedItems.Contains( listView.Items[ i ] ) ) {
							bottomIndex = i;
						}
					}
					Rectangle bounds = firstItem.Bounds;
					location.Y = location.Y + ( bottomIndex - topIndex ) * bounds.Height + 2 * bounds.Height;
				} else {
					location.Y = location.Y + 10;
				}
				object[] types = new Object[] { this.GetType() };
				ShowContextMenu(types, this.PointToScreen(location));
			}
			else if(e.KeyData == Keys.Enter)
			{
				ActivateSelectedItem();
			}
		}

		private void ShowContextMenu(object[] selTypes, Point p)
		{
			UIEnvironment.ShowContextMenu(selTypes, p.X, p.Y);
		}

        /// <summary>
        /// Static, so it is shared by every OutputView instance. AddMessage has a local of the same
        /// name that hides it. It stores the row under the pointer so the tooltip is reset only
        /// when the pointer reaches a different row.
        /// </summary>
        private static ListViewItem previousItem = null;

		/// <summary>
		/// The tooltip shows the hovered row's text and is cleared over empty space.
		/// </summary>
		private void listView_MouseMove(object sender, MouseEventArgs e)
		{
			ListViewItem item = listView.GetItemAt(e.X, e.Y);

            if (item != null)
            {
                if (item != previousItem)
                {
                    toolTip.SetToolTip(listView, item.Text);
                    previousItem = item;
                }
            }
            else
            {
                toolTip.SetToolTip(listView, string.Empty);
                previousItem = null;
            }
		}

        /// <summary>
        /// Returns a new print document over the list on each call.
        /// </summary>
        internal PrintDocument GetPrintDocument()
        {
            return new GridPrintDocument( this.listView );
        }

        private void comboBox1_DropDown( object sender, EventArgs e ) {
            // The logger can add new categories during execution
            foreach( string item in Logger.CategoryCaptions.Values ) {
                // Captions are only added (here and in SelectedCategory), never removed, so
                // categories stay listed after they go unused.
                if( !this.comboBox1.Items.Contains( item ) ) {
                    this.comboBox1.Items.Add( item );
                }
            }
        }

		/// <summary>
		/// Runs for programmatic selection changes too, from the constructor and from the
		/// SelectedCategory setter, and each one rebuilds the list.
		/// </summary>
		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			RefreshLoggedMessages();
		}
	}

    /// <summary>
    /// Tool window that owns one OutputView and routes ten command IDs to it. Both handlers are
    /// shared by all ten commands and dispatch on the ID.
    /// </summary>
    public class OutputViewWindow : ToolWindow, IPrintableWindow
    {
        OutputView _outputView;

        public OutputViewWindow()
            : base( "Output" )
        {
            _outputView = new OutputView();
            Control = _outputView;
            Caption = MainResource.OutputWindow;

            // Switching projects resets the filter to show all, which also rebuilds the list.
            Project.ActiveProjectChanged += new EventHandler(Project_ActiveProjectChanged);

            SubscribeTo( "EditCopy" );
            SubscribeTo( "EditSelectAll" );
            SubscribeTo( "OutputWindowShowAll" );
            SubscribeTo( "OutputWindowShowErrors" );
            SubscribeTo( "OutputWindowShowInformation" );
            SubscribeTo( "OutputWindowShowWarnings" );
            SubscribeTo( "OutputWindowShowWE" );
            SubscribeTo( "OutputWindowClear" );
            SubscribeTo("OutputWindowSaveToFile");
            SubscribeTo("OutputWindowActivate");
        }

        private void SubscribeTo( string cmdId )
        {
            CommandBarButton cmd = CommandBarButton.FromID( cmdId );
            cmd.UpdateCommandUI += new UpdateCommandUIEventHandler( cmd_UpdateCommandUI );
            cmd.ExecuteCommand += new ExecuteCommandEventHandler( cmd_ExecuteCommand );
        }

        /// <summary>
        /// IDs not listed here are ignored.
        /// </summary>
        private void OnExecuteCommand( string cmdId )
        {
            switch( cmdId )
            {
                case "EditCopy":
                    _outputView.CopyToClipboard();
                    break;
                case "EditSelectAll":
                    _outputView.SelectAll();
                    break;
                case "OutputWindowShowAll" :
                    _outputView.ActiveFilter = FilterType.NoFilter;
                    break;
                case "OutputWindowShowErrors" :
                    _outputView.ActiveFilter = FilterType.Errors;
                    break;
                case "OutputWindowShowInformation" :
                    _outputView.ActiveFilter = FilterType.Information;
                    break;
                case "OutputWindowShowWarnings" :
                    _outputView.ActiveFilter = FilterType.Warning;
                    break;
                case "OutputWindowShowWE" :
                    _outputView.ActiveFilter = FilterType.WarningAndErrors;
                    break;
                case "OutputWindowClear":
                    _outputView.Clear();
                    break;
                case "OutputWindowSaveToFile":
                    _outputView.SaveToFile();
                    break;
                case "OutputWindowActivate":
                    _outputView.ActivateSelectedItem();
                    break;
            }
        }

        private void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            _outputView.ActiveFilter = FilterType.NoFilter;
        }

        /// <summary>
        /// The five filter commands are always enabled and only the one matching the active filter
        /// is checked, so they behave as a radio group. Copy and save need a selection, select-all
        /// and clear need at least one shown row, and activate follows CanActivateSelectedItem.
        /// </summary>
        private void cmd_UpdateCommandUI( object sender, UpdateCommandUIEventArgs e )
        {
            FilterType filter = _outputView.ActiveFilter;
            switch( e.Id )
            {
                case "EditCopy" :
                    e.Enabled = _outputView.NumberOfSelectedItems > 0;
                    break;
                case "EditSelectAll":
                    e.Enabled = _outputView.Count > 0;
                    break;
                case "OutputWindowShowAll":
                    e.Enabled = true;
                    e.Checked = filter == FilterType.NoFilter;
                    break;
                case "OutputWindowShowErrors":
                    e.Enabled = true;
                    e.Checked = filter == FilterType.Errors;
                    break;
                case "OutputWindowShowInformation":
                    e.Enabled = true;
                    e.Checked = filter == FilterType.Information;
                    break;
                case "OutputWindowShowWarnings":
                    e.Enabled = true;
                    e.Checked = filter == FilterType.Warning;
                    break;
                case "OutputWindowClear":
                    e.Enabled = _outputView.Count > 0;
                    break;
                case "OutputWindowSaveToFile":
                    e.Enabled = _outputView.NumberOfSelectedItems > 0;
                    break;
                case "OutputWindowShowWE":
                    e.Enabled = true;
                    e.Checked = filter == FilterType.WarningAndErrors;
                    break;
                case "OutputWindowActivate":
                    e.Enabled = _outputView.CanActivateSelectedItem();
                    break;
            }
        }

        private void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            OnExecuteCommand(e.Id);
        }

        /// <summary>
        /// Implements IPrintableWindow by delegating to the view.
        /// </summary>
        public PrintDocument GetPrintDocument()
        {
            return _outputView.GetPrintDocument();
        }
    }
}
