using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using BriveDor.IBwin.CommonCode;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using IDComponent.Utility;
using IDComponent.AppResource;
using System.Xml;

namespace UserControls
{	

	/// <summary>
	/// Base form for folder or file browsing; derived classes choose the mode through the
	/// constructor flag and read the selection through the protected and public members below.
	/// </summary>
	public abstract class SystemBrowseDialog : RoundEdgedForm
	{
		#region Declaration

		/// <summary>
		/// Width in pixels of the invisible border band that WndProc treats as a resize handle.
		/// </summary>
		private const int cGrip = 8; // Grip size
		private const int cCaption = 25; // Caption bar height;
		private const string driveLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		/// <summary>
		/// Text and key of the single top-level node; every node's FullPath starts with it, which
		/// is why several paths are cut after the first backslash or after 12 characters ("My
		/// Computer\" is 12 characters).
		/// </summary>
		private const string ROOTNODE = "My Computer";
		/// <summary>
		/// Directory of the most recently selected or expanded node, set in BeforeSelect and
		/// BeforeExpand; exposed through info only when it exists on disk.
		/// </summary>
		protected DirectoryInfo folder;
		/// <summary>
		/// True makes expansions list files as well as folders and switches AfterSelect and
		/// btnOK_Click into file-selection rules.
		/// </summary>
		public bool isFileBrowse;
		/// <summary>
		/// Set by btnOK_Click just before closing, so a closing handler can tell a confirmed close
		/// from a user close.
		/// </summary>
		private bool submitted;
		private Util objUtil;
		/// <summary>
		/// True only between FillTree and the end of the next BeforeExpand; while set, BeforeExpand
		/// starts its worker but does not wait for it.
		/// </summary>
		private bool isExpanding;
		/// <summary>
		/// Static, so every UNC path confirmed through the verify-access link accumulates here
		/// across all instances of the dialog.
		/// </summary>
		public static List<string> NewUNCList = new List<string>();
		//added to store UNC and NEWUNC path after successfull connection of path
		public static Dictionary<string, string> allUNCPaths = new Dictionary<string, string>();
		/// <summary>
		/// When true, FillTree adds a "Network" node whose expansion enumerates network computers.
		/// </summary>
		public bool ShowNetworkComputers { get; set; }

		/// <summary>
		/// Include network drives in the browse list.
		/// </summary>
		public bool IncludeNetworkDrive { get; set; }
		/// <summary>
		/// Holds the file name
		/// </summary>
		protected string FileName { get; set; }

		//Variables related to VerifyAccessToNetwork Functionality
		public bool ShowVerifyAccessNetwork { get; set; }
		/// <summary>
		/// Set to true by the verify-access flow only when it produced a usable path in
		/// txtDiskImgFilePathText; Form2_Load resets it to false on every load.
		/// </summary>
		public bool FromVerifyAccessNetwork { get; set; }
		public string strUsernameVerifyAccess { get; set; }
		public string strPasswordVerifyAccess { get; set; }
		public string serverNameVerifyAccess { get; set; }
		public string sUserEnteredUNCVerifyAccess { get; set; }
		public string strNewUNCVerifyAccess { get; set; }
		public string txtDiskImgFilePathText { get; set; }
		public bool RestoreHDDTab { get; set; }
		public bool bIsBackup { get; set; }

		/// <summary>
		/// The static members below are shared by all instances and are overwritten by each network
		/// expansion; they carry the last server, its credentials and its connected UNC between
		/// GetSubDirsAndFiles, ifResultTrue and later folder expansions.
		/// </summary>
		public static string strNewUNC { get; set; }
		/// <summary>
		/// Static switch read by getD: when true, network folder listings also include *.img files.
		/// </summary>
		public static bool fileBrowser { get; set; }
		/// <summary>
		/// Computer node whose shares ifResultTrue fills; it must be assigned before ifResultTrue
		/// runs, which GetSubDirsAndFiles does just after reading the node's text.
		/// </summary>
		public static TreeNode currenttds { get; set; }
		public static string serverName { get; set; }
		public static string usrNme { get; set; }
		public static string paswrd { get; set; }
		public static string sUserEnteredUNC { get; set; }

		private string ELMERAIDRIVE = string.Empty;
		private string IBIDDISKIMAGEDATA = string.Empty;
		private string IBIDSYSTEMIMAGEDATA = string.Empty;
		/// <summary>
		/// Cleared by GetSubDirsAndFiles when an expansion must not proceed (path too long, server
		/// unreachable, credentials dialog cancelled); BeforeExpand then collapses the node,
		/// cancels the expansion and sets it back to true.
		/// </summary>
		private bool expand = true;
		/// <summary>
		/// Multi-select is modelled as tree checkboxes, so this property reads and writes
		/// trvLocalReeview.CheckBoxes directly.
		/// </summary>
		protected bool IsMultiSelectEnabled
		{
			get
			{
				return trvLocalReeview.CheckBoxes;
			}
			set
			{
				trvLocalReeview.CheckBoxes = value;
			}
		}

		/// <summary>
		/// Lower-cased filter patterns, one per assignment to Filter; an empty list means no
		/// filtering.
		/// </summary>
		private List<string> lstFilterExtn = new List<string>();
		/// <summary>
		/// Nodes currently checked, kept alongside fileNames so the same node is never recorded
		/// twice.
		/// </summary>
		private List<TreeNode> treeSelectedNodes = new List<TreeNode>();
		/// <summary>
		/// Paths of checked files in multi-select mode; cleared whenever no node is left checked.
		/// </summary>
		protected List<string> fileNames = new List<string>();

		private System.ComponentModel.IContainer components;
		protected System.Windows.Forms.TreeView trvLocalReeview;
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.Label lbl_TitleLocalBrwseDialg;
		private System.Windows.Forms.PictureBox pic_Resize;
		private System.Windows.Forms.PictureBox picClose;
		private System.Windows.Forms.ImageList imageList1;
		private CustomButton btnClose;
		private CustomButton btnOK;
		private System.Windows.Forms.PictureBox pictBoxLogo;
		private System.Windows.Forms.FlowLayoutPanel fpnlConnecting;
		private System.Windows.Forms.Label lblConnecting;
		private System.Windows.Forms.PictureBox pictConnectingDots;
		private System.Windows.Forms.FlowLayoutPanel fpnl_VerifyAccess;
		private System.Windows.Forms.LinkLabel linkLabelRestore;
		private System.Windows.Forms.PictureBox pictVerifyNetworkRestore;
		private System.Windows.Forms.ToolTip tooltipLocalBkp;

		/// <summary>
		/// Used with SendMessage in the MouseDown handler so that dragging the form body moves the
		/// window.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		#endregion Declaration

		#region C'tor

		/// <summary>
		/// isFileBrowse is stored before InitializeComponent so it is set before any control
		/// exists; checkboxes are then switched off, so multi-select has to be turned on explicitly
		/// by a derived class.
		/// </summary>
		public SystemBrowseDialog(bool isfilebrowse)
		{
			isFileBrowse = isfilebrowse;
			InitializeComponent();

			this.Icon = UserControls.Properties.Resources.form_icon;
			// Replaces the designer's window text with the product name from Util.
			this.Text = Util.ProductName;

			IncludeNetworkDrive = false;

			this.IsMultiSelectEnabled = false;
			// Util instance used for tracing, profile and file access and the connection check;
			// built from the local data path and the application's startup folder.
			objUtil = new Util(Util.GetLocalPath(), System.Windows.Forms.Application.StartupPath);
			// These three resource strings serve as the message-box caption and as the expected
			// disk-image folder names in the verify-access flow.
			ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
			IBIDDISKIMAGEDATA = ResourceDictionary.Resources.GetResource("IBIDDISKIMAGEDATA");
			IBIDSYSTEMIMAGEDATA = ResourceDictionary.Resources.GetResource("IBIDSYSTEMIMAGEDATA");
			// Added after InitializeComponent, which already subscribes Form2_Load, so on load
			// Form2_Load runs first and SystemBrowseDialog_Load second.
			this.Load += new System.EventHandler(this.SystemBrowseDialog_Load);
			// Runs last so it sees every control created by InitializeComponent.
			UserControls.Utility.LocalizationUtility.RenderControls(this);
		}

		#endregion C'tor

		#region Windows Form Designer generated code

		/// <summary>
		/// Disposes the designer container (image list and tooltip) before the base form releases
		/// its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The image list order fixes the index values used everywhere: 0 root, 1
		/// drive, 2 network drive or computer, 3 folder, 4 file. The Select button starts disabled,
		/// and the connecting and verify-access panels start hidden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemBrowseDialog));
			this.trvLocalReeview = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.lblCaption = new System.Windows.Forms.Label();
			this.lbl_TitleLocalBrwseDialg = new System.Windows.Forms.Label();
			this.pic_Resize = new System.Windows.Forms.PictureBox();
			this.picClose = new System.Windows.Forms.PictureBox();
			this.btnClose = new CustomButton();
			this.btnOK = new CustomButton();
			this.pictBoxLogo = new System.Windows.Forms.PictureBox();
			this.fpnlConnecting = new System.Windows.Forms.FlowLayoutPanel();
			this.lblConnecting = new System.Windows.Forms.Label();
			this.pictConnectingDots = new System.Windows.Forms.PictureBox();
			this.fpnl_VerifyAccess = new System.Windows.Forms.FlowLayoutPanel();
			this.linkLabelRestore = new System.Windows.Forms.LinkLabel();
			this.pictVerifyNetworkRestore = new System.Windows.Forms.PictureBox();
			this.tooltipLocalBkp = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pic_Resize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picClose)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictBoxLogo)).BeginInit();
			this.fpnlConnecting.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictConnectingDots)).BeginInit();
			this.fpnl_VerifyAccess.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictVerifyNetworkRestore)).BeginInit();
			this.SuspendLayout();
			// 
			// trvLocalReeview
			// 
			this.trvLocalReeview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.trvLocalReeview.CheckBoxes = true;
			this.trvLocalReeview.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.trvLocalReeview.ImageIndex = 0;
			this.trvLocalReeview.ImageList = this.imageList1;
			this.trvLocalReeview.Location = new System.Drawing.Point(20, 100);
			this.trvLocalReeview.Name = "trvLocalReeview";
			this.trvLocalReeview.SelectedImageIndex = 0;
			this.trvLocalReeview.Size = new System.Drawing.Size(530, 275);
			this.trvLocalReeview.TabIndex = 2;
			this.trvLocalReeview.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.trvLocalReeview_AfterCheck);
			this.trvLocalReeview.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
			this.trvLocalReeview.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
			this.trvLocalReeview.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "idewin_ico_local.bmp");
			this.imageList1.Images.SetKeyName(1, "idewin_ico_drive.bmp");
			this.imageList1.Images.SetKeyName(2, "idewin_ico_netdrive.bmp");
			this.imageList1.Images.SetKeyName(3, "Folder.bmp");
			this.imageList1.Images.SetKeyName(4, "Leaf.bmp");
			// 
			// lblCaption
			// 
			this.lblCaption.AutoSize = true;
			this.lblCaption.BackColor = System.Drawing.Color.Transparent;
			this.lblCaption.Location = new System.Drawing.Point(19, 69);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(85, 15);
			this.lblCaption.TabIndex = 26;
			this.lblCaption.Text = "Select a folder";
			// 
			// lbl_TitleLocalBrwseDialg
			// 
			this.lbl_TitleLocalBrwseDialg.AutoSize = true;
			this.lbl_TitleLocalBrwseDialg.BackColor = System.Drawing.Color.Transparent;
			this.lbl_TitleLocalBrwseDialg.Font = new System.Drawing.Font("Arial", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.lbl_TitleLocalBrwseDialg.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
			this.lbl_TitleLocalBrwseDialg.Location = new System.Drawing.Point(55, 18);
			this.lbl_TitleLocalBrwseDialg.Name = "lbl_TitleLocalBrwseDialg";
			this.lbl_TitleLocalBrwseDialg.Size = new System.Drawing.Size(174, 19);
			this.lbl_TitleLocalBrwseDialg.TabIndex = 44;
			this.lbl_TitleLocalBrwseDialg.Text = "Browse My Computer";
			// 
			// pic_Resize
			// 
			this.pic_Resize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pic_Resize.BackColor = System.Drawing.Color.Transparent;
			this.pic_Resize.Image = global::UserControls.Properties.Resources.ide_main_dragresize;
			this.pic_Resize.Location = new System.Drawing.Point(558, 414);
			this.pic_Resize.Name = "pic_Resize";
			this.pic_Resize.Size = new System.Drawing.Size(14, 13);
			this.pic_Resize.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pic_Resize.TabIndex = 50;
			this.pic_Resize.TabStop = false;
			// 
			// picClose
			// 
			this.picClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.picClose.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(241)))), ((int)(((byte)(247)))));
			this.picClose.Image = ((System.Drawing.Image)(resources.GetObject("picClose.Image")));
			this.picClose.Location = new System.Drawing.Point(549, 21);
			this.picClose.Name = "picClose";
			this.picClose.Size = new System.Drawing.Size(9, 12);
			this.picClose.TabIndex = 51;
			this.picClose.TabStop = false;
			this.picClose.Visible = false;
			this.picClose.Click += new System.EventHandler(this.picClose_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.AutoSize = true;
			this.btnClose.BackColor = System.Drawing.Color.Transparent;
			this.btnClose.BorderThicknes = 1;
			this.btnClose.CornerRadius.All = 0;
			this.btnClose.CornerRadius.BottomLeft = 0;
			this.btnClose.CornerRadius.BottomRight = 0;
			this.btnClose.CornerRadius.TopLeft = 0;
			this.btnClose.CornerRadius.TopRight = 0;
			this.btnClose.CustomStyle.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
			this.btnClose.CustomStyle.ClickBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(73)))), ((int)(((byte)(122)))));
			this.btnClose.CustomStyle.ClickColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(214)))), ((int)(((byte)(244)))));
			this.btnClose.CustomStyle.Color1 = System.Drawing.Color.Empty;
			this.btnClose.CustomStyle.Color2 = System.Drawing.Color.Empty;
			this.btnClose.CustomStyle.EndPoint1 = 0;
			this.btnClose.CustomStyle.EndPoint2 = 0;
			this.btnClose.CustomStyle.HasMultiColor = false;
			this.btnClose.CustomStyle.MouseHoverBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(73)))), ((int)(((byte)(122)))));
			this.btnClose.CustomStyle.MouseHoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(241)))), ((int)(((byte)(255)))));
			this.btnClose.CustomStyle.NormalColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.btnClose.CustomStyle.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.btnClose.FlatAppearance.BorderSize = 0;
			this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnClose.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.btnClose.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
			this.btnClose.ImageStyle.ImageSize = new System.Drawing.Size(0, 0);
			this.btnClose.ImageStyle.Padding = new System.Windows.Forms.Padding(0);
			this.btnClose.ImageStyle.ShowImage = false;
			this.btnClose.Location = new System.Drawing.Point(405, 384);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(68, 27);
			this.btnClose.TabIndex = 52;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = false;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.AutoSize = true;
			this.btnOK.BackColor = System.Drawing.Color.Transparent;
			this.btnOK.BorderThicknes = 0;
			this.btnOK.CornerRadius.All = 0;
			this.btnOK.CornerRadius.BottomLeft = 0;
			this.btnOK.CornerRadius.BottomRight = 0;
			this.btnOK.CornerRadius.TopLeft = 0;
			this.btnOK.CornerRadius.TopRight = 0;
			this.btnOK.CustomStyle.BorderColor = System.Drawing.Color.Empty;
			this.btnOK.CustomStyle.ClickBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(73)))), ((int)(((byte)(122)))));
			this.btnOK.CustomStyle.ClickColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(73)))), ((int)(((byte)(122)))));
			this.btnOK.CustomStyle.Color1 = System.Drawing.Color.Empty;
			this.btnOK.CustomStyle.Color2 = System.Drawing.Color.Empty;
			this.btnOK.CustomStyle.EndPoint1 = 0;
			this.btnOK.CustomStyle.EndPoint2 = 0;
			this.btnOK.CustomStyle.HasMultiColor = false;
			this.btnOK.CustomStyle.MouseHoverBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(53)))), ((int)(((byte)(96)))));
			this.btnOK.CustomStyle.MouseHoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(134)))), ((int)(((byte)(198)))));
			this.btnOK.CustomStyle.NormalColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
			this.btnOK.CustomStyle.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
			this.btnOK.Enabled = false;
			this.btnOK.FlatAppearance.BorderSize = 0;
			this.btnOK.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.btnOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOK.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.btnOK.ForeColor = System.Drawing.Color.White;
			this.btnOK.ImageStyle.ImageSize = new System.Drawing.Size(0, 0);
			this.btnOK.ImageStyle.Padding = new System.Windows.Forms.Padding(0);
			this.btnOK.ImageStyle.ShowImage = false;
			this.btnOK.Location = new System.Drawing.Point(479, 384);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(71, 27);
			this.btnOK.TabIndex = 53;
			this.btnOK.Text = "Select";
			this.btnOK.UseVisualStyleBackColor = false;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// pictBoxLogo
			// 
			this.pictBoxLogo.BackColor = System.Drawing.Color.Transparent;
			this.pictBoxLogo.Image = global::UserControls.Properties.Resources.popup_screen_logo1;
			this.pictBoxLogo.Location = new System.Drawing.Point(22, 7);
			this.pictBoxLogo.Name = "pictBoxLogo";
			this.pictBoxLogo.Size = new System.Drawing.Size(31, 37);
			this.pictBoxLogo.TabIndex = 54;
			this.pictBoxLogo.TabStop = false;
			// 
			// fpnlConnecting
			// 
			this.fpnlConnecting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.fpnlConnecting.BackColor = System.Drawing.Color.Transparent;
			this.fpnlConnecting.Controls.Add(this.lblConnecting);
			this.fpnlConnecting.Controls.Add(this.pictConnectingDots);
			this.fpnlConnecting.Location = new System.Drawing.Point(14, 387);
			this.fpnlConnecting.Name = "fpnlConnecting";
			this.fpnlConnecting.Size = new System.Drawing.Size(146, 28);
			this.fpnlConnecting.TabIndex = 132;
			this.fpnlConnecting.Visible = false;
			this.fpnlConnecting.VisibleChanged += new System.EventHandler(this.fpnlConnecting_VisibleChanged);
			// 
			// lblConnecting
			// 
			this.lblConnecting.AutoSize = true;
			this.lblConnecting.Font = new System.Drawing.Font("Arial", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.lblConnecting.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
			this.lblConnecting.Location = new System.Drawing.Point(5, 5);
			this.lblConnecting.Margin = new System.Windows.Forms.Padding(5);
			this.lblConnecting.Name = "lblConnecting";
			this.lblConnecting.Size = new System.Drawing.Size(77, 16);
			this.lblConnecting.TabIndex = 130;
			this.lblConnecting.Text = "Connecting ";
			// 
			// pictConnectingDots
			// 
			this.pictConnectingDots.Image = global::UserControls.Properties.Resources.connecting;
			this.pictConnectingDots.Location = new System.Drawing.Point(87, 12);
			this.pictConnectingDots.Margin = new System.Windows.Forms.Padding(0, 12, 5, 5);
			this.pictConnectingDots.Name = "pictConnectingDots";
			this.pictConnectingDots.Size = new System.Drawing.Size(23, 5);
			this.pictConnectingDots.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictConnectingDots.TabIndex = 131;
			this.pictConnectingDots.TabStop = false;
			// 
			// fpnl_VerifyAccess
			// 
			this.fpnl_VerifyAccess.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.fpnl_VerifyAccess.AutoSize = true;
			this.fpnl_VerifyAccess.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.fpnl_VerifyAccess.Controls.Add(this.linkLabelRestore);
			this.fpnl_VerifyAccess.Controls.Add(this.pictVerifyNetworkRestore);
			this.fpnl_VerifyAccess.Location = new System.Drawing.Point(147, 207);
			this.fpnl_VerifyAccess.Name = "fpnl_VerifyAccess";
			this.fpnl_VerifyAccess.Size = new System.Drawing.Size(278, 15);
			this.fpnl_VerifyAccess.TabIndex = 167;
			this.fpnl_VerifyAccess.Visible = false;
			// 
			// linkLabelRestore
			// 
			this.linkLabelRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.linkLabelRestore.AutoSize = true;
			this.linkLabelRestore.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.linkLabelRestore.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.linkLabelRestore.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(139)))), ((int)(((byte)(199)))));
			this.linkLabelRestore.Location = new System.Drawing.Point(0, 0);
			this.linkLabelRestore.Margin = new System.Windows.Forms.Padding(0);
			this.linkLabelRestore.Name = "linkLabelRestore";
			this.linkLabelRestore.Size = new System.Drawing.Size(260, 15);
			this.linkLabelRestore.TabIndex = 163;
			this.linkLabelRestore.TabStop = true;
			this.linkLabelRestore.Text = "Verify access to network location for restore";
			this.linkLabelRestore.Visible = false;
			this.linkLabelRestore.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRestore_LinkClicked);
			// 
			// pictVerifyNetworkRestore
			// 
			this.pictVerifyNetworkRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pictVerifyNetworkRestore.BackColor = System.Drawing.Color.Transparent;
			this.pictVerifyNetworkRestore.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictVerifyNetworkRestore.Image = ((System.Drawing.Image)(resources.GetObject("pictVerifyNetworkRestore.Image")));
			this.pictVerifyNetworkRestore.Location = new System.Drawing.Point(265, 2);
			this.pictVerifyNetworkRestore.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.pictVerifyNetworkRestore.Name = "pictVerifyNetworkRestore";
			this.pictVerifyNetworkRestore.Size = new System.Drawing.Size(13, 13);
			this.pictVerifyNetworkRestore.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictVerifyNetworkRestore.TabIndex = 164;
			this.pictVerifyNetworkRestore.TabStop = false;
			this.pictVerifyNetworkRestore.Visible = false;
			this.pictVerifyNetworkRestore.Click += new System.EventHandler(this.pictVerifyNetworkRestore_Click);
			this.pictVerifyNetworkRestore.MouseHover += new System.EventHandler(this.pictVerifyNetworkRestore_MouseHover);
			// 
			// tooltipLocalBkp
			// 
			this.tooltipLocalBkp.AutomaticDelay = 3000;
			this.tooltipLocalBkp.AutoPopDelay = 30000;
			this.tooltipLocalBkp.InitialDelay = 200;
			this.tooltipLocalBkp.IsBalloon = true;
			this.tooltipLocalBkp.ReshowDelay = 200;
			this.tooltipLocalBkp.ShowAlways = true;
			// 
			// SystemBrowseDialog
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(573, 428);
			this.Controls.Add(this.fpnl_VerifyAccess);
			this.Controls.Add(this.fpnlConnecting);
			this.Controls.Add(this.pictBoxLogo);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.picClose);
			this.Controls.Add(this.pic_Resize);
			this.Controls.Add(this.lbl_TitleLocalBrwseDialg);
			this.Controls.Add(this.lblCaption);
			this.Controls.Add(this.trvLocalReeview);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(573, 467);
			this.Name = "SystemBrowseDialog";
			this.Text = "BriveDor";
			this.Load += new System.EventHandler(this.Form2_Load);
			this.Shown += new System.EventHandler(this.SystemBrowseDialog_Shown);
			this.ResizeEnd += new System.EventHandler(this.SystemBrowseDialog_ResizeEnd);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SystemBrowseDialog_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SystemBrowseDialog_MouseDown);
			this.MouseHover += new System.EventHandler(this.frmLocalFolderBrowse_MouseOver);
			this.Resize += new System.EventHandler(this.SystemBrowseDialog_Resize);
			((System.ComponentModel.ISupportInitialize)(this.pic_Resize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picClose)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictBoxLogo)).EndInit();
			this.fpnlConnecting.ResumeLayout(false);
			this.fpnlConnecting.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictConnectingDots)).EndInit();
			this.fpnl_VerifyAccess.ResumeLayout(false);
			this.fpnl_VerifyAccess.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictVerifyNetworkRestore)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Windows Form Designer generated code

		#region Events
		/// <summary>
		/// Second Load handler; it sets the verify-access link text for backup or restore after
		/// Form2_Load has positioned its panel.
		/// </summary>
		private void SystemBrowseDialog_Load(object sender, EventArgs e)
		{
			Reset_Image();
			//To set the linklabel text as backup/restore location based on the tab.
			if (bIsBackup)
			{
				linkLabelRestore.Text = "Verify access to network location for backup";
			}
			else
			{
				linkLabelRestore.Text = "Verify access to network location for restore";
			}
		}
		#endregion Events

		#region UI Methods
		/// <summary>
		/// Fills the treeview with the drive details.
		/// </summary>
		private void FillTree()
		{
			try
			{
				string mapServerPath = string.Empty;

				trvLocalReeview.Nodes.Clear();

				// The root is added with a true Tag, which makes GetSubDirsAndFiles return at once
				// for it, since its children come from this method and not from the file system.
				TreeNode rootnode = trvLocalReeview.Nodes.Add(ROOTNODE, ROOTNODE, 0, 0);
				// Lets the root's upcoming expansion in SystemBrowseDialog_Shown start its worker
				// without blocking on it.
				isExpanding = true;
				rootnode.Tag = true;
				rootnode.Expand();

				// A drive that throws while being read is written to the console and skipped, so
				// one bad drive does not stop the rest of the list.
				foreach (DriveInfo drive in DriveInfo.GetDrives())
				{
					mapServerPath = drive.Name;

					try
					{
						//Adding Network Drives into Treeview
						if (drive.DriveType == DriveType.Network
							&& !IncludeNetworkDrive)
						{
							// Network drives are left out unless IncludeNetworkDrive was set.
							continue;
						}

						// Image 2 is the network-drive icon and image 1 the local-drive icon.
						int tmpimageindex = (drive.DriveType == DriveType.Network) ? 2 : 1;

						TreeNode newnode = new TreeNode(drive.Name, tmpimageindex, tmpimageindex);

						// Placeholder child so the node shows an expand glyph; GetSubDirsAndFiles
						// clears it and adds the real contents on the first expansion.
						newnode.Nodes.Add("Folder");
						rootnode.Nodes.Add(newnode);
					}
					catch (Exception exc)
					{
						Console.WriteLine(exc.Message);
					}
				}

				if (ShowNetworkComputers)
				{
					TreeNode network = new TreeNode("Network", 2, 2);
					network.Nodes.Add("Folder");
					rootnode.Nodes.Add(network);
				}


			}
			catch (Exception ex)
			{
				// Any failure leaves whatever nodes were added so far and is only traced.
				objUtil.Write_Trace("Error in LocalFolderBrowseDialog.FillTree." + ex.ToString());
			}
		}

		/// <summary>
		/// Signature that lets GetSubDirsAndFiles be invoked on the UI thread with the node as its
		/// single argument.
		/// </summary>
		private delegate void DataReceiveHandler(object treenode);
		/// <summary>
		/// Retrieves folder and file names for Networkn Drive
		/// </summary>
		/// <param name="treenode"></param>
		private void GetSubDirsAndFiles(object treenode)
		{
			// When called from the expansion thread, the whole method is re-run on the UI thread
			// through Invoke, which blocks the worker until it completes; BeforeExpand's DoEvents
			// loop is what lets the UI thread pick that call up.
			if (this.InvokeRequired)
			{
				this.Invoke(new DataReceiveHandler(GetSubDirsAndFiles), new object[] { treenode });
				return;
			}
			// Searching for network
			TreeNode parent = null;
			List<string> lstFiles = new List<string>();

			#region Validate Tree Node

			//Code to validate the tree node.
			if (treenode is TreeNode)
			{
				parent = treenode as TreeNode;
			}
			else
			{
				return;
			}
			// The root (Tag true) is never re-enumerated, so its drive list from FillTree is kept.
			if (parent.Tag != null && parent.Tag is bool && ((bool)parent.Tag))
			{
				return;
			}
			#endregion Validate Tree Node

			try
			{
				// Deep network paths are refused: expand is cleared so BeforeExpand collapses the
				// node again.
				if (parent.FullPath.Contains("My Computer\\Network\\") && parent.FullPath.Length > 200)
				{
					expand = false;
					objUtil.Write_Trace("Path length is too long.The fully qualified file name must be less than 200 characters.");
					MessageBoxForm.Show("The path is too long.");
					return;
				}

				//Code to get the sub directories from the system.
				string currentUserName = Util.CurrentUser(objUtil.APPDATA_PATH);

				// The "My Computer\" prefix is cut off, e.g. "My Computer\C:\\Data" gives
				// "C:\\Data".
				DirectoryInfo tmpDir = new DirectoryInfo(parent.FullPath.Substring(parent.FullPath.IndexOf('\\') + 1));

				string strDirectory = ResourceDictionary.Resources.GetResource("IBCOMMON");

				#region Network

				// Expanding the "Network" node replaces its placeholder with one node per network
				// computer.
				if (parent.Text == "Network")
				{
					trvLocalReeview.BeginUpdate();
					if (trvLocalReeview.InvokeRequired)
					{
						trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Clear(); }));
					}
					else
					{
						parent.Nodes.Clear();
					}
					List<string> allNetworkPCID = new List<string>();
					NetworkPathForBrowser ntwkForBrwr = new NetworkPathForBrowser();
					// Computer enumeration runs on its own thread while this UI-thread code polls
					// every 100 ms and pumps messages, so the window keeps repainting during a
					// slow network scan.
					Thread thread2 = new Thread(delegate ()
					{
						allNetworkPCID = ntwkForBrwr.get_allNetworkdrivers();
					});
					thread2.Start();


					while (thread2.IsAlive)
					{
						Thread.Sleep(100);
						Application.DoEvents();
					}
					try
					{
						// An empty result only produces a message; the node is left with no
						// children.
						if (allNetworkPCID.Count <= 0)
						{
							MessageBoxForm.Show("No Network computers found.");
						}
					}
					catch
					{

					}

					foreach (string file in allNetworkPCID)
					{
						TreeNode newNode1 = new TreeNode(file, 2, 2);
						// Each computer gets a placeholder child named "Network"; when the
						// computer is expanded, its parent's text is "Network", which routes it to
						// the server branch below.
						newNode1.Nodes.Add("Network");
						if (trvLocalReeview.InvokeRequired)
						{
							trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Add(newNode1); }));
						}
						else
						{
							parent.Nodes.Add(newNode1);
						}
					}
					trvLocalReeview.EndUpdate();
				}

				#endregion Network

				else if (parent.Parent.Text == "Network")
				{
					//Code to get the computer name when double clicked the computer name under network tree.

					serverName = parent.Text;
					currenttds = parent;
					try
					{
						string iMan = serverName;
						// serverName becomes the UNC form "\\name", which is the key used in
						// validatedServers, vs and allUNCPaths.
						serverName = @"\\" + serverName;

						NetworkPathForBrowser VerifyAccessIPAddressUsingPing = new NetworkPathForBrowser();
						bool VerifyAccess = VerifyAccessIPAddressUsingPing.PingDrive(@iMan);
						if (!VerifyAccess)
						{
							//Network driveworkaround
							MessageBoxForm.Show("Could not connect to the selected path: " + iMan);
							// An unreachable computer cancels the expansion through the expand
							// flag.
							expand = false;
							return;
						}
					}
					catch (Exception ex)
					{
						objUtil.Write_Trace("Error while trying to retrieve folders." + ex.Message);
						return;
					}

					// Server not yet known in this process: first try the saved entries in
					// MapIMDet.txt, then the credentials dialog.
					if (!NetworkPathForBrowser.validatedServers.Contains(serverName))
					{
						string Username = string.Empty;
						string Password = string.Empty;
						List<string> lstErrLines = new List<string>();
						string newPathBrwsr = string.Empty;
						string content = string.Empty;
						string strDefaultUserName = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
						string strUsername = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
						string strDefaultUserNameWUM = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
						string actualUserName = string.Empty;
						// Resolves the profile user name that, together with the current Windows
						// user, selects the per-user folder holding MapIMDet.txt.
						objUtil.ReadUserProfile(objUtil.APPDATA_PATH + strDirectory + @"\", strDefaultUserName, strUsername, "username", ref actualUserName);
						if (File.Exists(objUtil.APPDATA_PATH + strDirectory + @"\" + actualUserName + @"\" + currentUserName + @"\" + "MapIMDet.txt"))
						{
							objUtil.Read_File(objUtil.APPDATA_PATH + strDirectory + @"\" + actualUserName + @"\" + currentUserName + @"\", "MapIMDet.txt", ref content);
						}
						// The file holds one XML element per line; lines without "drive" are
						// ignored, and a missing file leaves content empty so nothing is loaded.
						foreach (var FetchCred in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
						{
							if (FetchCred.Contains("drive"))
							{
								XmlReader reader = XmlReader.Create(new StringReader(FetchCred));

								reader.Read();
								// Entries with drive "*" or "\\" describe whole servers. Their unc
								// value is cut to the server part, e.g. "\\host\share\dir" gives
								// "host\share\dir", then "host", then "\\host", and its
								// credentials are decrypted and registered as validated.
								if (reader.GetAttribute("drive").Trim() == "*" || reader.GetAttribute("drive").Trim() == @"\\")
								{
									string tempServerPath = reader.GetAttribute("unc").Trim();
									tempServerPath = tempServerPath.Substring(2);
									if (tempServerPath.Contains(@"\"))
									{
										tempServerPath = tempServerPath.Substring(0, tempServerPath.IndexOf(@"\"));
									}
									tempServerPath = @"\\" + tempServerPath;
									Username = reader.GetAttribute("username").Trim();
									Password = reader.GetAttribute("password").Trim();
									Password = Util.DecryptPwd(Password);
									NetworkPathForBrowser.validatedServers.Add(tempServerPath);
									NetworkPathForBrowser.validatedServersStruct vsRtrvd = new NetworkPathForBrowser.validatedServersStruct(tempServerPath, Username, Password, "Network");
									NetworkPathForBrowser.vs.Add(vsRtrvd);
								}
							}
						}
						// Still unknown after reading the file, so the user is asked for
						// credentials.
						if (!NetworkPathForBrowser.validatedServers.Contains(serverName))
						{
							CredentialsForNetworkPath credForNetPath = new CredentialsForNetworkPath(serverName);
							if (credForNetPath.ShowDialog() == DialogResult.OK)
							{
								trvLocalReeview.BeginUpdate();
								if (trvLocalReeview.InvokeRequired)
								{
									trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Clear(); }));
								}
								else
								{
									parent.Nodes.Clear();
								}
								// The dialog's entered server, connected UNC and credentials
								// become the shared static state, and the mapping is recorded once
								// per entered UNC.
								sUserEnteredUNC = serverName;
								strNewUNC = CredentialsForNetworkPath.strNewUNC;
								usrNme = CredentialsForNetworkPath.strUsername;
								paswrd = CredentialsForNetworkPath.strPassword;
								if (!allUNCPaths.Keys.Contains(sUserEnteredUNC))
								{
									allUNCPaths.Add(@sUserEnteredUNC, @strNewUNC);
								}

								NetworkPathForBrowser.validatedServers.Add(serverName);
								NetworkPathForBrowser.validatedServersStruct vs = new NetworkPathForBrowser.validatedServersStruct(serverName, usrNme, paswrd, "Network");
								// Saved before listing the shares so the credentials are stored
								// even if share enumeration fails.
								SaveMapDetails(serverName, usrNme, paswrd, "Network");
								NetworkPathForBrowser.vs.Add(vs);
								ifResultTrue();
								trvLocalReeview.EndUpdate();
							}
							else
							{
								// Cancelling the credentials dialog cancels the expansion.
								expand = false;
							}
						}
						else
						{
							// The server was found in the file: the first stored credentials for
							// this UNC are used.
							foreach (NetworkPathForBrowser.validatedServersStruct fetvals in NetworkPathForBrowser.vs)
							{
								if (fetvals.UNC == serverName)
								{
									usrNme = fetvals.userName;
									paswrd = fetvals.password;
									break;
								}
							}
							sUserEnteredUNC = serverName;
							bool result = false;
							// An earlier successful connection in this dialog session is reused
							// without running the connection check again.
							if (allUNCPaths.Keys.Contains(sUserEnteredUNC))
							{

								allUNCPaths.TryGetValue(sUserEnteredUNC, out newPathBrwsr);
								result = true;
							}
							else
							{
								// Otherwise the connection check is run with the stored
								// credentials and returns the connected UNC in newPathBrwsr, or
								// false with error lines.
								result = objUtil.CheckNetUseCommand(serverName, usrNme, paswrd, ref lstErrLines, ref newPathBrwsr, "");
							}
							if (result)
							{
								trvLocalReeview.BeginUpdate();
								if (trvLocalReeview.InvokeRequired)
								{
									trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Clear(); }));
								}
								else
								{
									parent.Nodes.Clear();
								}
								objUtil.newPathUNC = newPathBrwsr;
								strNewUNC = newPathBrwsr;
								if (!allUNCPaths.Keys.Contains(sUserEnteredUNC))
								{
									allUNCPaths.Add(@sUserEnteredUNC, @strNewUNC);
								}

								objUtil.Write_Trace("Connected to the server: " + serverName);
								ifResultTrue();
								trvLocalReeview.EndUpdate();
							}
							else
							{
								// Stored credentials failed, so the user gets one chance to enter
								// new ones; success replaces the saved entry for this server.
								objUtil.Write_Trace("Could not connect to the server: " + serverName);
								CredentialsForNetworkPath credForNetPath = new CredentialsForNetworkPath(serverName);
								if (credForNetPath.ShowDialog() == DialogResult.OK)
								{
									trvLocalReeview.BeginUpdate();
									if (trvLocalReeview.InvokeRequired)
									{
										trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Clear(); }));
									}
									else
									{
										parent.Nodes.Clear();
									}
									//Restoring the UNC path with the entered credentials
									strNewUNC = CredentialsForNetworkPath.strNewUNC;
									sUserEnteredUNC = serverName;
									if (!allUNCPaths.Keys.Contains(sUserEnteredUNC))
									{
										allUNCPaths.Add(@sUserEnteredUNC, @strNewUNC);
									}
									usrNme = CredentialsForNetworkPath.strUsername;
									paswrd = CredentialsForNetworkPath.strPassword;
									// Removed and added again so the server stays listed once
									// after the new credentials are saved.
									NetworkPathForBrowser.validatedServers.Remove(serverName);
									SaveMapDetails(serverName, usrNme, paswrd, "Network");
									objUtil.Write_Trace("Connected to server: " + serverName);
									NetworkPathForBrowser.validatedServers.Add(serverName);
									NetworkPathForBrowser.validatedServersStruct vs = new NetworkPathForBrowser.validatedServersStruct(serverName, usrNme, paswrd, "Network");
									NetworkPathForBrowser.vs.Add(vs);
									ifResultTrue();
									trvLocalReeview.EndUpdate();
								}
								else
								{
									// Cancelled after a failed connection: the node is collapsed
									// and nothing is listed.
									expand = false;
									objUtil.Write_Trace("Could not connect to the server: " + serverName);
									return;
								}
							}
						}
					}
					else if (NetworkPathForBrowser.validatedServers.Contains(serverName))
					{
						List<string> lstErrLines = new List<string>();
						string newPathBrwsr = string.Empty;
						foreach (NetworkPathForBrowser.validatedServersStruct fetvals in NetworkPathForBrowser.vs)
						{
							if (fetvals.UNC == serverName)
							{
								usrNme = fetvals.userName;
								paswrd = fetvals.password;
								break;
							}
						}
						// The extra braces below only scope the block; flow is the same as the
						// file-found case.
						sUserEnteredUNC = serverName;
						{
							bool result = false;
							if (allUNCPaths.Keys.Contains(sUserEnteredUNC))
							{

								allUNCPaths.TryGetValue(sUserEnteredUNC, out newPathBrwsr);
								result = true;
							}
							else
							{
								result = objUtil.CheckNetUseCommand(serverName, usrNme, paswrd, ref lstErrLines, ref newPathBrwsr, "");
							}
							if (result)
							{
								trvLocalReeview.BeginUpdate();
								if (trvLocalReeview.InvokeRequired)
								{
									trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Clear(); }));
								}
								else
								{
									parent.Nodes.Clear();
								}
								objUtil.newPathUNC = newPathBrwsr;
								strNewUNC = newPathBrwsr;
								if (!allUNCPaths.Keys.Contains(sUserEnteredUNC))
								{
									allUNCPaths.Add(@sUserEnteredUNC, @strNewUNC);
								}

								objUtil.Write_Trace("Connected to server: " + newPathBrwsr);
								ifResultTrue();
								trvLocalReeview.EndUpdate();
							}
							else
							{
								objUtil.Write_Trace("Could not connect to the server: " + serverName);
								CredentialsForNetworkPath credForNetPath = new CredentialsForNetworkPath(serverName);
								if (credForNetPath.ShowDialog() == DialogResult.OK)
								{
									trvLocalReeview.BeginUpdate();
									if (trvLocalReeview.InvokeRequired)
									{
										trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Clear(); }));
									}
									else
									{
										parent.Nodes.Clear();
									}
									sUserEnteredUNC = serverName;
									strNewUNC = CredentialsForNetworkPath.strNewUNC;
									usrNme = CredentialsForNetworkPath.strUsername;
									paswrd = CredentialsForNetworkPath.strPassword;
									if (!allUNCPaths.Keys.Contains(sUserEnteredUNC))
									{
										allUNCPaths.Add(@sUserEnteredUNC, @strNewUNC);
									}
									NetworkPathForBrowser.validatedServers.Add(serverName);
									NetworkPathForBrowser.validatedServersStruct vs = new NetworkPathForBrowser.validatedServersStruct(serverName, usrNme, paswrd, "Network");
									SaveMapDetails(serverName, usrNme, paswrd, "Network");
									NetworkPathForBrowser.vs.Add(vs);
									ifResultTrue();
									trvLocalReeview.EndUpdate();
								}
								else
								{
									objUtil.Write_Trace("Could not connect to the server: " + serverName);
									expand = false;
									return;
								}
							}
						}
					}
				}

				else if (parent.FullPath.Contains("My Computer\\Network\\"))
				{
					// Avoid Event Handling When We Open A Network Folder
					trvLocalReeview.BeginUpdate();
					if (trvLocalReeview.InvokeRequired)
					{
						trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Clear(); }));
					}
					else
					{
						parent.Nodes.Clear();
					}
					string tempUsrPathName = @"My Computer\Network\";
					// For "My Computer\Network\host\share\dir" this yields "host\share\dir";
					// sNewUNCPath then becomes "\\host\share\dir" with the user-entered server
					// replaced by the connected UNC from the last network expansion.
					string sClickedPath = parent.FullPath.Substring((parent.FullPath.IndexOf(tempUsrPathName) + tempUsrPathName.Length));
					sClickedPath = @"\\" + sClickedPath.Substring(0, sClickedPath.IndexOf(@"\"));
					string sNewUNCPath = @"\\" + parent.FullPath.Substring((parent.FullPath.IndexOf(tempUsrPathName) + tempUsrPathName.Length));
					sNewUNCPath = sNewUNCPath.Replace(sUserEnteredUNC, strNewUNC);
					getD(sNewUNCPath, parent);
					trvLocalReeview.EndUpdate();
				}

				else
				{
					// Avoid Event Handling When We Open A Local Folder

					trvLocalReeview.BeginUpdate();

					#region Load Nodes & Files

					if (trvLocalReeview.InvokeRequired)
					{
						trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Clear(); }));
					}
					else
					{
						parent.Nodes.Clear();
					}

					// Local folders: the enumerator returns directories and files together;
					// directories become folder nodes at once, and files are held back so they
					// appear after all folders.
					foreach (FileData tmpData in FastDirectoryEnumerator.EnumerateFiles(parent.FullPath.Substring(parent.FullPath.IndexOf('\\') + 1)))
					{
						// "." and ".." are skipped, as are entries whose attributes are exactly
						// Hidden, System and Directory; an entry with any further flag does not
						// match this test.
						if (!(tmpData.Name.Equals(".") || tmpData.Name.Equals("..") || tmpData.Attributes == (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory)))
						{
							if ((tmpData.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
							{
								TreeNode newNode = new TreeNode(tmpData.Name, 3, 3);
								newNode.Nodes.Add("Folder");
								if (trvLocalReeview.InvokeRequired)
								{
									trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Add(newNode); }));
								}
								else
								{
									parent.Nodes.Add(newNode);
								}
							}
							else
							{
								lstFiles.Add(tmpData.Name);
							}
						}
					}

					// Files are shown only in file-browse mode, only if they contain a dot, and
					// only if there is no filter, the filter holds "*.*", or some filter entry
					// contains "*" plus the extension. Example: "a.b.img" gives ".img", so the
					// check is for "*.img".
					if (isFileBrowse)
					{
						foreach (string file in lstFiles)
						{
							if (file.Contains("."))
							{
								if (lstFilterExtn.Count == 0 ||
									lstFilterExtn.Contains("*.*") ||
									lstFilterExtn.Any(tmplstErrLine => tmplstErrLine.Contains(string.Format("*{0}", file.Substring(file.LastIndexOf('.'))))))
								{
									TreeNode newNode = new TreeNode(file, 4, 4);

									if (trvLocalReeview.InvokeRequired)
									{
										trvLocalReeview.Invoke(new MethodInvoker(delegate { parent.Nodes.Add(newNode); }));
									}
									else
									{
										parent.Nodes.Add(newNode);
									}
								}
							}
						}
					}
					#endregion Load Nodes & Files

					trvLocalReeview.EndUpdate();
				}
			}
			catch (Exception e)
			{
				// Errors are traced; nodes cleared above stay cleared, so a failed expansion shows
				// an empty node.
				objUtil.Write_Trace("Error in LocalFolderBrowseDialog.GetSubDirsAndFiles." + e.ToString());
			}
		}

		/// <summary>
		/// Rewrites MapIMDet.txt with a new server entry first, followed by the earlier entries:
		/// lines whose drive is not "\\" are kept as written; "\\" lines for other servers are kept
		/// with currentuse set to 0; a "\\" line for this server is dropped.
		/// </summary>
		private void SaveMapDetails(string serverName, string strUsername, string strPassword, string driveType)
		{
			objUtil.Write_Trace("Saving Map Drive Details");
			string userProfileText = string.Empty;
			string filePath = string.Empty;
			string encPassword = string.Empty;
			string mapServerPathDrive = string.Empty;
			string content = string.Empty;
			try
			{
				// The password is stored only in the form returned by Util.EncryptPwd;
				// GetSubDirsAndFiles reverses it with Util.DecryptPwd.
				encPassword = Util.EncryptPwd(strPassword);

				mapServerPathDrive = "<item drive=\"" + "*" + "\" unc=\"" + serverName + "\" username=\"" + strUsername + "\" password=\"" + encPassword + "\" currentuse=\"1\"/>";
				// Escapes "&" and "'" in the built line so it still parses as XML when read back.
				mapServerPathDrive = mapServerPathDrive.Replace("&", "&amp;").Replace("'", "&apos;");

				string strDirectory = ResourceDictionary.Resources.GetResource("IBCOMMON");
				
				
				string strDefaultUserName = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
				string strProductUserName = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
				string strDefaultUserNameWUM = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
				string actualUserName = string.Empty;

				string currentUserName = Util.CurrentUser(objUtil.APPDATA_PATH);

				objUtil.ReadUserProfile(objUtil.APPDATA_PATH + strDirectory + @"\", strDefaultUserName, strProductUserName, "username", ref actualUserName);
				filePath = objUtil.APPDATA_PATH + strDirectory + @"\" + actualUserName + @"\" + currentUserName + @"\" + "MapIMDet.txt";
				// The old content is read first and the file then deleted, so the append below
				// writes the rebuilt list as the file's content.
				if (File.Exists(filePath))
				{
					objUtil.Write_Trace("SystemBrowseDialog.SaveMapDetails: Deleting file " + filePath);
					objUtil.Read_File(objUtil.APPDATA_PATH + strDirectory + @"\" + actualUserName + @"\" + currentUserName + @"\", "MapIMDet.txt", ref content);
					Util.DeleteFileEx(filePath);
				}

				foreach (var FetchCred in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (FetchCred.Contains("drive"))
					{
						XmlReader reader = XmlReader.Create(new StringReader(FetchCred));

						reader.Read();
						// A line missing one of the attributes read here throws, and the outer
						// catch abandons the whole save with only a trace.
						if (reader.GetAttribute("drive").Trim() != @"\\")
						{
							mapServerPathDrive = (mapServerPathDrive + Environment.NewLine + FetchCred);
						}
						else if (reader.GetAttribute("unc").Trim() != serverName)
						{
							string fetchData = "<item drive=\"" + reader.GetAttribute("drive").Trim() + "\" unc=\"" + reader.GetAttribute("unc").Trim() + "\" username=\"" + reader.GetAttribute("username").Trim() + "\" password=\"" + reader.GetAttribute("password").Trim() + "\" currentuse=\"0\"/>";
							fetchData = fetchData.Replace("&", "&amp;");
							fetchData = fetchData.Replace("'", "&apos;");
							mapServerPathDrive = (mapServerPathDrive + Environment.NewLine + fetchData);
						}
					}
				}
				// Written as Unicode, one entry per line, the format the reader in
				// GetSubDirsAndFiles splits on line breaks.
				objUtil.WriteFile_Append(objUtil.APPDATA_PATH + strDirectory + @"\" + actualUserName + @"\" + currentUserName + @"\", "MapIMDet.txt", mapServerPathDrive, System.Text.Encoding.Unicode);
				objUtil.Write_Trace("SystemBrowseDialog.SaveMapDetails: Details saved to file " + filePath);
			}

			catch (Exception e)
			{
				objUtil.Write_Trace("Error in LocalFolderBrowseDialog.SaveMapDetails." + e.ToString());
			}
		}
		/// <summary>
		/// Lists the shares of the server in strNewUNC under the node in currenttds, each with a
		/// placeholder so it can be expanded through the network-folder branch.
		/// </summary>
		public void ifResultTrue()
		{
			try
			{
				// Drops the leading "\\", e.g. "\\host" gives "host", the form the share
				// enumeration is given.
				string serverName = strNewUNC.Substring(2);
				NetworkPathForBrowser nwsharesnode = new NetworkPathForBrowser();

				foreach (string nwshares in nwsharesnode.EnumNetShares(@serverName))
				{
					// DirectoryInfo is used only to take the last path segment as the share's
					// display name.
					DirectoryInfo mshrname = new DirectoryInfo(nwshares);
					TreeNode newNode = new TreeNode(mshrname.Name, 3, 3);
					newNode.Nodes.Add("Folder");
					if (trvLocalReeview.InvokeRequired)
					{
						trvLocalReeview.Invoke(new MethodInvoker(delegate { currenttds.Nodes.Add(newNode); }));
					}
					else
					{
						currenttds.Nodes.Add(newNode);
					}
				}
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Error in LocalFolderBrowseDialog.ifResultTrue." + ex.ToString());
			}
		}

		/// <summary>
		/// Lists the top-level folders of a UNC path under tds, each with a placeholder child, and
		/// when fileBrowser is set also its *.img files as leaves.
		/// </summary>
		public void getD(string servername, TreeNode tds)
		{
			List<string> fol = new List<string>();
			DirectoryInfo dir = new DirectoryInfo(servername);
			try
			{
				foreach (string fName in Directory.GetDirectories(servername, "*", SearchOption.TopDirectoryOnly))
				{
					string strDir = fName.Substring(servername.Length);
					if (String.Compare("$Recycle.Bin", strDir, StringComparison.OrdinalIgnoreCase) != 0)
					{
						fol.Add(fName);
					}
				}
				//Iterating through folders and add to treeview
				foreach (string file in fol)
				{
					DirectoryInfo fold = new DirectoryInfo(file);
					TreeNode newNode = new TreeNode(fold.Name, 3, 3);
					newNode.Nodes.Add("Folder");
					if (trvLocalReeview.InvokeRequired)
					{
						trvLocalReeview.Invoke(new MethodInvoker(delegate { tds.Nodes.Add(newNode); }));
					}
					else
					{
						tds.Nodes.Add(newNode);
					}
				}
				//Iterating through imagefiles
				if (fileBrowser)
				{

					foreach (string imgfile in Directory.GetFiles(servername, "*.img", SearchOption.TopDirectoryOnly))
					{

						FileInfo fleImg = new FileInfo(imgfile);
						TreeNode newNode1 = new TreeNode(fleImg.Name, 4, 4);
						if (trvLocalReeview.InvokeRequired)
						{
							trvLocalReeview.Invoke(new MethodInvoker(delegate { tds.Nodes.Add(newNode1); }));
						}
						else
						{
							tds.Nodes.Add(newNode1);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A folder that cannot be read is traced and leaves tds with whatever was added
				// before the failure.
				objUtil.Write_Trace("Error in LocalFolderBrowseDialog.GetD." + ex.ToString());
			}

		}

		/// <summary>
		/// Correct the UNC path by removing the extra "\" at the 3rd position
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private string FixPath(TreeNode node)
		{
			// Returns the selected node's FullPath with the doubled backslash after a drive
			// removed, e.g. "My Computer\C:\\Data" (first "\\" at index 14) becomes "My
			// Computer\C:\Data"; the "My Computer\" prefix is kept, and a path without "\\" after
			// index 1 is unchanged.
			string path = "";
			try
			{
				path = node.FullPath;

				int first = path.IndexOf(@"\\");
				if (first > 1)
					path = node.FullPath.Remove(first, 1);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			return path;
		}

		/// <summary>
		/// Write-only: each assignment adds one lower-cased pattern, so several filters are built
		/// up by repeated assignment and none can be removed.
		/// </summary>
		public string Filter
		{
			set
			{
				lstFilterExtn.Add(value.ToLowerInvariant());
			}
		}

		/// <summary>
		/// To Set Label location
		/// </summary>
		public void lblCaptionLocation()
		{
			// Places the caption 15 pixels above the tree, for use after the tree has been moved.
			try
			{
				lblCaption.Location = new Point(lblCaption.Left, (trvLocalReeview.Top - lblCaption.Height - 15));
			}
			catch
			{

			}
		}

		/// <summary>
		/// Specify the caption for the dialog
		/// </summary>
		public string Caption
		{
			get { return lblCaption.Text; }
			set
			{
				lblCaption.Text = value;
			}
		}

		private void LoadExtensions(string filter)
		{
			string[] temp = filter.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);
		}


		/// <summary>
		/// Occurs before a tree node is selected. Records the selected directory.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			try
			{
				// Nodes below the root have paths longer than "My Computer\" (12 characters), so
				// the prefix is removed; the root itself keeps its text as the path.
				if (e.Node.FullPath.Length > 12)
				{
					folder = new DirectoryInfo(e.Node.FullPath.Substring(e.Node.FullPath.IndexOf('\\') + 1));
				}
				else
				{
					folder = new DirectoryInfo(e.Node.FullPath);
				}
			}
			catch (Exception)
			{
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// In multi-select file mode at least one checked node is required; otherwise the
			// Select button is disabled again and the list of checked files is emptied.
			if (this.isFileBrowse && this.IsMultiSelectEnabled && !IsAnyNodeChecked(trvLocalReeview.Nodes))
			{
				MessageBoxForm.Show(UserControls.Utility.LocalizationUtility.GetLocalizedMessage("MSG_SEL_ONE_FL"));
				this.btnOK.Enabled = false;
				this.fileNames.Clear();
				return;
			}
			// Connected-UNC mappings are static and are discarded once the dialog is confirmed.
			allUNCPaths.Clear();
			this.DialogResult = DialogResult.OK;
			submitted = true;
			Close();
		}

		public string FullPath
		{
			get
			{
				// Null when nothing is selected; otherwise the FixPath form, which still begins
				// with "My Computer\".
				return ((trvLocalReeview.SelectedNode == null) ? null : FixPath(trvLocalReeview.SelectedNode));
			}
		}

		public DirectoryInfo info
		{
			// Null when no node has been selected or expanded or when that path does not exist.
			get { return (folder == null || !folder.Exists) ? null : folder; }
		}

		/// <summary>
		/// Re-entry guard: DoEvents in the wait loop can deliver another expansion, which is
		/// cancelled while one is still running.
		/// </summary>
		bool bIsExpanding = false;
		private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			try
			{
				if (bIsExpanding)
				{
					e.Cancel = true;
					return;
				}
				this.Cursor = Cursors.WaitCursor;
				//Verify access functionality to network path
				if (e.Node.FullPath.Trim().ToLowerInvariant().StartsWith(@"My Computer\Network".ToLowerInvariant()))
				{
					// Expanding anything under "Network" shows the verify-access link and the
					// connecting indicator; the indicator's VisibleChanged handler hides the
					// verify panel while it is shown.
					this.linkLabelRestore.Visible = this.pictVerifyNetworkRestore.Visible = true;
					this.fpnlConnecting.Visible = true;
				}
				else
				{
					this.linkLabelRestore.Visible = this.pictVerifyNetworkRestore.Visible = false;
				}
				bIsExpanding = true;
				// The node is handed to GetSubDirsAndFiles on a new thread, which marshals the
				// real work back to the UI thread.
				Thread TDir = new Thread(new ParameterizedThreadStart(GetSubDirsAndFiles));
				TDir.Start(e.Node);
				// Except on the root's first expansion, the UI thread waits here, pumping messages
				// every 100 ms so the worker's Invoke can run.
				if (!isExpanding)
				{
					while (TDir.IsAlive)
					{
						Application.DoEvents();
						System.Threading.Thread.Sleep(100);
					}
				}

				this.Cursor = Cursors.Default;
				this.fpnlConnecting.Visible = bIsExpanding = false;

				// The worker cleared expand to refuse this node, so it is collapsed, the expansion
				// cancelled and the flag reset for the next one.
				if (!expand)
				{
					e.Node.Collapse();
					expand = true;
					e.Cancel = true;
				}

				// Assigning the node path as a DirectoryInfo object
				if (e.Node.FullPath.Length > 200)
				{
					objUtil.Write_Trace("Path length is too long." + e.Node.FullPath);
				}
				else if (e.Node.FullPath.Length > 12)
				{
					folder = new DirectoryInfo(e.Node.FullPath.Substring(e.Node.FullPath.IndexOf('\\') + 1));
				}
				else
				{
					folder = new DirectoryInfo(e.Node.FullPath);
				}
				// Both flags are cleared here so later expansions wait for their worker and are no
				// longer blocked by the guard.
				isExpanding = false;
				bIsExpanding = false;
			}
			catch (Exception ex)
			{
				objUtil.Write_Trace("Exception occured in LocalFolderBrowseDialog.treeView1_beforeExpand" + ex.ToString());
			}
		}

		private void Form2_Load(object sender, EventArgs e)
		{
			try
			{
				trvLocalReeview.Refresh();
				this.pictBoxLogo.Image = UserControls.Properties.Resources.popup_logo;
				// Puts the verify-access panel 15 pixels below the tree and 5 pixels to its left.
				this.fpnl_VerifyAccess.Location = new Point(this.trvLocalReeview.Left - 5, this.trvLocalReeview.Bottom + 15);
				this.fpnl_VerifyAccess.Visible = this.ShowVerifyAccessNetwork;
				this.FromVerifyAccessNetwork = false;
			}
			catch
			{
                //redundant catch body
			}
		}

		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			try
			{
				// In file mode the selection is validated as a file and Select is enabled only for
				// an existing file with an extension; with multi-select on, AfterCheck drives the
				// button instead.
				if (this.isFileBrowse)
				{

					if (this.IsMultiSelectEnabled) return;

					// Network files are returned as UNC paths, e.g. "My
					// Computer\Network\host\share\a.img" gives "\\host\share\a.img".
					if (e.Node != null && !String.IsNullOrEmpty(e.Node.FullPath) && e.Node.FullPath.Contains(@"My Computer\Network\"))
					{
						string tempPathName = @"My Computer\Network\";
						string serverName = e.Node.FullPath.Substring((e.Node.FullPath.IndexOf(tempPathName) + tempPathName.Length));
						serverName = @"\\" + serverName.Substring(0, serverName.IndexOf(@"\"));
						string selName = @"\\" + e.Node.FullPath.Substring((e.Node.FullPath.IndexOf(tempPathName) + tempPathName.Length));
						FileName = selName;
					}
					else if (e.Node != null && !string.IsNullOrEmpty(e.Node.FullPath))
					{
						FileName = e.Node.FullPath.Substring(e.Node.FullPath.IndexOf(@"\") + 1);
						// Substring(12) removes the 12-character "My Computer\" prefix.
						FileName = e.Node.FullPath.Substring(12);
					}

					FileInfo selFile = null;
					try
					{
						selFile = new FileInfo(this.FileName);
						// A missing file returns without changing the Select button.
						if (!selFile.Exists)
						{
							return;
						}
						if (string.IsNullOrEmpty(selFile.Extension))
						{
							this.btnOK.Enabled = false;
							return;
						}
					}
					catch (Exception)
					{
						MessageBoxForm.Show(UserControls.Utility.LocalizationUtility.GetLocalizedMessage("MSG_INVALID_FL"));
						return;
					}
					if (selFile == null ||
						(lstFilterExtn.Contains("*.*") &&
						 lstFilterExtn.Contains(string.Format("*{0}", selFile.Extension).ToLowerInvariant())))
					{
						MessageBoxForm.Show(UserControls.Utility.LocalizationUtility.GetLocalizedMessage("MSG_INVALID_FL"));
						return;
					}

					this.btnOK.Enabled = !this.IsMultiSelectEnabled;
				}
				else
				{
					// Folder mode: the "Network" node and the computer nodes below it cannot be
					// selected, and neither can the root, which has no parent.
					if (e.Node.Text == "Network" || (e.Node.Parent != null && e.Node.Parent.Text == "Network"))
						this.btnOK.Enabled = false;
					else
						// Enable the submit button only if the selection is not the root node.
						this.btnOK.Enabled = (e.Node.Parent != null);
				}
			}
			catch
			{
                //redundant catch body
			}
		}

		private void Reset_Image(System.Windows.Forms.Button btnButton)
		{
		}

		private void Reset_Image()
		{
		}

		private void btnOK_MouseOver(object sender, EventArgs e)
		{
			this.Reset_Image(btnOK);

		}

		private void btnClose_MouseMove(object sender, EventArgs e)
		{
			this.Reset_Image(btnClose);
		}

		private void frmLocalFolderBrowse_MouseOver(object sender, EventArgs e)
		{
			this.Reset_Image();
		}

		/// <summary>
		/// Clears the static UNC mappings before closing; as a modal dialog it then returns without
		/// the OK result.
		/// </summary>
		private void btnClose_Click(object sender, EventArgs e)
		{
			try
			{
				allUNCPaths.Clear();
				Close();
			}
			catch
			{
                //redundant catch body
			}
		}

		private void trvLocalReeview_AfterCheck(object sender, TreeViewEventArgs e)
		{
			try
			{
				string path = string.Empty;

				if (e.Node != null && !String.IsNullOrEmpty(e.Node.FullPath))
				{
					// Builds a file path from the node, e.g. "My Computer\C:\\data\a.img" gives
					// "C:\\data\a.img" and then "C:\data\a.img".
					path = e.Node.FullPath.Substring(e.Node.FullPath.IndexOf(@"\") + 1);
					path = path.Replace(@"\\", @"\");
				}


				if (e.Node != null && e.Node.Checked)
				{
					FileInfo temp = null;

					// A path FileInfo rejects is reported and unchecked; the unchecking raises
					// AfterCheck again and runs the removal branch.
					try
					{
						temp = new FileInfo(path);
					}
					catch (Exception)
					{
						MessageBoxForm.Show(UserControls.Utility.LocalizationUtility.GetLocalizedMessage("MSG_INVALID_FL"));
						e.Node.Checked = false;
						return;
					}

					// With filters set, a checked file must match "*.*" or "*" plus its
					// lower-cased extension, e.g. "a.IMG" is tested as "*.img".
					if (lstFilterExtn.Count > 0)
					{
						if (temp == null ||
							(!lstFilterExtn.Contains("*.*") &&
							 !lstFilterExtn.Contains(string.Format("*{0}", temp.Extension).ToLowerInvariant())))
						{
							MessageBoxForm.Show(UserControls.Utility.LocalizationUtility.GetLocalizedMessage("MSG_INVALID_FL"));
							e.Node.Checked = false;
							return;
						}
					}

					// Node and path are each recorded only once, so checking the same item twice
					// leaves one entry.
					if (!treeSelectedNodes.Contains(e.Node))
					{
						treeSelectedNodes.Add(e.Node);

						if (fileNames == null)
						{
							fileNames = new List<string>();
						}

						if (!fileNames.Contains(path))
						{
							fileNames.Add(path);
						}
					}
				}
				else
				{
					if (treeSelectedNodes.Contains(e.Node))
					{
						treeSelectedNodes.Remove(e.Node);
					}

					if (fileNames != null && fileNames.Contains(path))
					{
						fileNames.Remove(path);
					}
				}


				//Check if any node is selected, enable the "Select" button
				if (IsAnyNodeChecked(this.trvLocalReeview.Nodes))
				{
					this.btnOK.Enabled = true;
				}
				else
				{
					this.btnOK.Enabled = false;
					this.fileNames.Clear();
				}
			}
			catch
			{
                //redundant catch body
			}
		}

		/// <summary>
		/// Depth-first search returning true at the first checked node; nodes are searched before
		/// their children, and any exception gives false.
		/// </summary>
		private bool IsAnyNodeChecked(TreeNodeCollection tnc)
		{
			//this method will traverse all of the child nodes of the tree
			//and if it finds any checked node it returns true.
			//otherwise it returns false.
			try
			{
				bool _result = false;
				foreach (TreeNode node in tnc)
				{
					if (node.Checked)
					{
						_result = true;
						break;
					}
					else
					{
						_result = IsAnyNodeChecked(node.Nodes);

						if (_result)
							break;
					}
				}
				return _result;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void SystemBrowseDialog_MouseDown(object sender, MouseEventArgs e)
		{

			try
			{
				// Releasing the mouse and posting a caption-bar button-down makes a drag anywhere
				// on the form background move the window like a title bar.
				ReleaseCapture();
				SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Win32 non-client left-button-down message and the hit-test code for the caption area.
		/// </summary>
		private const int WM_NCLBUTTONDOWN = 0xA1;
		private const int HTCAPTION = 0x2;
		protected override void WndProc(ref Message m)
		{
			try
			{
				if (m.Msg == 0x84) //WM_NCHITTEST - Handles Titlebar, borders and resizes called by .NET when hover mouse over control/form
				{
					Point pos = Cursor.Position;
					pos = this.PointToClient(pos);
					// Corners are tested before edges so a point in both bands resizes diagonally.
					// Example: with a 573 by 428 client area, (570, 425) has X at least 565 and Y
					// at least 420, so the result is 17, bottom-right.
					if (pos.X >= ClientSize.Width - cGrip && pos.Y >= ClientSize.Height - cGrip)
					{
						m.Result = (IntPtr)17; return;
					}


					if (pos.X >= ClientSize.Width - cGrip && pos.Y <= cGrip)
					{
						// The codes returned here are the Win32 hit-test values: 14 top-right, 13
						// top-left, 16 bottom-left, 11 right, 10 left, 15 bottom; there is no
						// top-edge case, so the top band goes to the base handler.
						m.Result = (IntPtr)14; return;
					}
					if (pos.X <= cGrip && pos.Y <= cGrip)
					{
						m.Result = (IntPtr)13; return;
					}


					if (pos.X <= cGrip && pos.Y >= ClientSize.Height - cGrip)
					{
						m.Result = (IntPtr)16; return;
					}
					if (pos.X >= ClientSize.Width - cGrip)
					{
						m.Result = (IntPtr)11; return;
					}
					if (pos.X <= cGrip)
					{
						m.Result = (IntPtr)10; return;
					}



					if (pos.Y >= ClientSize.Height - cGrip)
					{
						m.Result = (IntPtr)15; return;
					}
				}
				// Every other message and every point outside the grip bands is handled by the
				// base form.
				base.WndProc(ref m);

			}
			catch (Exception)
			{

			}

		}

		private void SystemBrowseDialog_ResizeEnd(object sender, EventArgs e)
		{
			try
			{
				// Repaints the header band once a resize finishes.
				this.Invalidate(false);
			}
			catch
			{
                //redundant catch body
			}
		}

		private void picClose_Click(object sender, EventArgs e)
		{
			allUNCPaths.Clear();
			Close();
		}

		private void SystemBrowseDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// On a user close without confirmation the static UNC mappings are dropped; a
			// confirmed close only resets submitted.
			if (e.CloseReason == CloseReason.UserClosing && !submitted)
			{
				allUNCPaths.Clear();
				return;
			}
			submitted = false;
		}

		private void SystemBrowseDialog_Shown(object sender, EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// The tree is built only once the window is visible, under a wait cursor, and the
				// root is then expanded to show the drives.
				FillTree();
				if (trvLocalReeview.Nodes != null && trvLocalReeview.Nodes.Count > 0)
				{
					trvLocalReeview.Nodes[0].Expand();
				}

				this.Cursor = Cursors.Default;
			}
			catch
			{
                //redundant catch body
			}
		}


		#region Effects

		private void SystemBrowseDialog_Resize(object sender, EventArgs e)
		{
			// The header band's width depends on the form width, so every size change repaints it.
			this.Invalidate();
		}

		/// <summary>
		/// Fills and outlines a rectangle whose corners are arcs of diameter CornerRadius, shrunk
		/// first by the pen width so the stroke stays inside Bounds.
		/// </summary>
		private void DrawRoundedRectangle(System.Drawing.Graphics gfx, Rectangle Bounds, int CornerRadius, System.Drawing.Pen DrawPen, System.Drawing.Color FillColor)
		{

			try
			{

				int StrokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
				Bounds = Rectangle.Inflate(Bounds, -StrokeOffset, -StrokeOffset);
				DrawPen.EndCap = DrawPen.StartCap = LineCap.Round;

				GraphicsPath gfxPath = new GraphicsPath();
				gfxPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
				gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
				gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
				gfxPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
				// Closes the figure so straight edges join the four arcs.
				gfxPath.CloseAllFigures();

				gfx.FillPath(new SolidBrush(FillColor), gfxPath);
				gfx.DrawPath(DrawPen, gfxPath);

			}
			catch
			{


			}
		}




		private void SystemBrowseDialog_Paint(object sender, PaintEventArgs e)
		{
			System.Drawing.Graphics gfx = e.Graphics;
			Rectangle rect = new Rectangle(-1, -1, this.Width + 1, (this.Height + 1));
			// Header band from the top edge down to 11 pixels above the caption label; with the
			// caption at Y 69 it is 58 pixels tall, and DrawRoundedRectangle then insets it by one
			// pixel for the one-pixel pen.
			rect = new Rectangle(0, -1, (this.Width - 1), (lblCaption.Location.Y) - 11);
			System.Drawing.Pen DrawPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(234, 241, 247));
			DrawRoundedRectangle(gfx, rect, 1, DrawPen, System.Drawing.Color.FromArgb(234, 241, 247));
			DrawPen.Dispose();



		}


		#endregion Effects

		#region VerifyAccessToNetwork Functionality
		/// <summary>
		/// To link to the network location to verify access.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void linkLabelRestore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Opens the network path dialog; on OK its static credentials and UNC values are
				// copied here and a network view opens on that path for choosing the folder or
				// file.
				NetworkPathForBrowser newpath = new NetworkPathForBrowser();
				this.FromVerifyAccessNetwork = false;

				if (newpath.ShowDialog() == DialogResult.OK)
				{
					//If network successfull restore data will be added to image in the partent form
					strUsernameVerifyAccess = NetworkPathForBrowser.strUsername;
					strPasswordVerifyAccess = NetworkPathForBrowser.strPassword;
					serverNameVerifyAccess = NetworkPathForBrowser.serverName;
					sUserEnteredUNCVerifyAccess = NetworkPathForBrowser.sUserEnteredUNC;
					var _newUNC = NetworkPathForBrowser.strNewUNC;
					strNewUNC = _newUNC;
					strNewUNCVerifyAccess = _newUNC;
					// The confirmed UNC is also stored in this dialog's static strNewUNC and the
					// static NewUNCList.
					NewUNCList.Add(strNewUNC);
					Backup.Controls.NetworkView browsedata = new Backup.Controls.NetworkView(isFileBrowse,true,false);
					browsedata.DrawNetworkTree(sUserEnteredUNCVerifyAccess);
					Backup.Controls.NetworkView.strNewUNC = strNewUNCVerifyAccess;
					Backup.Controls.NetworkView.strUserEnteredPath = sUserEnteredUNCVerifyAccess;
					// The entered-to-connected UNC mapping is registered with the network view
					// once, in its own static map.
					if (!Backup.Controls.NetworkView.allUNCPaths.Keys.Contains(@sUserEnteredUNCVerifyAccess))
					{
						Backup.Controls.NetworkView.allUNCPaths.Add(@sUserEnteredUNCVerifyAccess, @strNewUNCVerifyAccess);
					}
					if (browsedata.ShowDialog() == DialogResult.OK)
					{
						string res = browsedata.SelectedFolder;

						if (isFileBrowse)
						{
							// Files named MBR.img or GPT.img are rejected for restore.
							if (res.EndsWith("MBR.img") || res.EndsWith("GPT.img"))
							{
								MessageBoxForm.Show("System reserved [MBR / GPT] cannot be restored.");
							}
							else if (RestoreHDDTab)
							{
								// For the hard-disk restore tab the image folder must hold
								// Backup.ini whose DiskBackup OSName is set and is not
								// "Non_OS_Drive"; local paths have doubled backslashes collapsed.
								string strOSName = string.Empty;
								//To check if the restore path has the backup ini file.
								var backupIniFileDirectory = res.Substring(0, res.LastIndexOf("\\"));
								if (File.Exists(backupIniFileDirectory + System.IO.Path.DirectorySeparatorChar + "Backup.ini"))
								{
									//To read the OS name from the ini file.
									objUtil.ReadDiskBackupIniFile(backupIniFileDirectory, "Backup.ini", "DiskBackup", "OSName", ref strOSName);
									if (string.IsNullOrEmpty(strOSName))
									{
										MessageBoxForm.Show("Select the operating system disk image file.");
										return;
									}
									if (strOSName.Trim().ToLowerInvariant() == "Non_OS_Drive".ToLowerInvariant())
									{
										MessageBoxForm.Show("Select the operating system disk image file.");
										return;
									}
									if (!res.StartsWith(@"\"))
									{
										txtDiskImgFilePathText = res.Replace("\\\\", "\\");
									}
									else
									{
										txtDiskImgFilePathText = res;
									}
									this.FromVerifyAccessNetwork = true;
								}
								else
								{
									//Backup ini file doesn't exist.
									MessageBoxForm.Show(UserControls.Utility.LocalizationUtility.GetLocalizedMessage("MSG_BACKUP_INI_MISSING"), ELMERAIDRIVE);
									txtDiskImgFilePathText = string.Empty;
									return;
								}
							}
							else if (!res.StartsWith(@"\\"))
							{
								txtDiskImgFilePathText = res.Replace("\\\\", "\\");
								this.FromVerifyAccessNetwork = true;
							}
							else
							{
								// For UNC selections, _path becomes the name of the folder three
								// levels above the file, e.g. "\\srv\D\a\b\x.img" gives
								// "\\srv\D\a\b", "\\srv\D\a", "\\srv\D" and then "D".
								string _drive = Directory.GetDirectoryRoot(res);
								var _path = res.Substring(0, res.LastIndexOf('\\'));
								if (_path.Contains(@"\"))
								{
									_path = _path.Substring(0, _path.LastIndexOf('\\'));
								}
								if (_path.Contains(@"\"))
								{
									_path = _path.Substring(0, _path.LastIndexOf('\\'));
								}
								if (_path.Contains(@"\"))
								{
									_path = _path.Substring(_path.LastIndexOf('\\') + 1);
								}
								if (!_path.Equals(IBIDDISKIMAGEDATA) || !_path.Equals(IBIDSYSTEMIMAGEDATA) ||
									!_path.Equals(@"IDDriveImage") || !_path.Equals(@"IDHDImage"))
								{
									// That folder name must equal the disk-image folder name from
									// the resources or "IDDriveImage"; otherwise the path is
									// cleared and the dialog stays open.
									if (!_path.Equals(ResourceDictionary.Resources.GetResource("IBIDDISKIMAGEDATA")) &&
										!_path.Equals(@"IDDriveImage"))
									{
										MessageBoxForm.Show(@"Invalid Path. Please select Disk Image file(.img) from " + ResourceDictionary.Resources.GetResource("IBIDDISKIMAGEDATA") + " / IDDriveImage folder.");
										txtDiskImgFilePathText = string.Empty;
										return;
									}
								}
								txtDiskImgFilePathText = res;
								this.FromVerifyAccessNetwork = true;
							}
						}
						else
						{
							// In folder mode the network view's selection is returned as chosen.
							txtDiskImgFilePathText = res;
							this.FromVerifyAccessNetwork = true;
						}

					}
					browsedata.Close();
					browsedata.Dispose();
					// Reached whenever the network path dialog returned OK and no check above
					// returned early, even if the network view itself was cancelled; callers
					// should test FromVerifyAccessNetwork.
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
			catch (Exception)
			{
				objUtil.Write_Trace("Exception occured in DiskImageControl.linkLabelRestore_LinkClicked.");
			}
		}
		/// <summary>
		/// To display tooltip in network .
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pictVerifyNetworkRestore_Click(object sender, EventArgs e)
		{
			try
			{
				// The tooltip text describes the UNC format expected for backup or for restore,
				// depending on bIsBackup.
				if (bIsBackup)
				{
					this.tooltipLocalBkp.SetToolTip(pictVerifyNetworkRestore, "Enter NAS/Network UNC path (\"\\\\IP Address or Computer name\\dir\") \ndetails for backup location");
				}
				else
				{
					this.tooltipLocalBkp.SetToolTip(pictVerifyNetworkRestore, "Enter NAS/Network UNC path (\"\\\\IP Address or Computer name\\dir\") \ndetails for restore location");
				}
			}
			catch
			{
                //redundant catch body
			}
		}
		/// <summary>
		/// To display tooltip in network on mouse hover.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pictVerifyNetworkRestore_MouseHover(object sender, EventArgs e)
		{
			try
			{
				// Hovering reuses the click handler so the tooltip is set up before it shows.
				this.pictVerifyNetworkRestore_Click(null, null);
			}
			catch
			{
                //redundant catch body
			}
		}

		private void fpnlConnecting_VisibleChanged(object sender, EventArgs e)
		{
			try
			{
				// The verify-access panel takes the opposite visibility of the connecting
				// indicator and is re-placed under the tree, which may have moved after a resize.
				this.fpnl_VerifyAccess.Visible = this.fpnlConnecting.Visible == false;
				this.fpnl_VerifyAccess.Location = new Point(this.trvLocalReeview.Left - 5, this.trvLocalReeview.Bottom + 15);
			}
			catch
			{
                //redundant catch body
			}
		}
		#endregion VerifyAccessToNetwork Functionality

		#endregion UI Methods
	}
}
