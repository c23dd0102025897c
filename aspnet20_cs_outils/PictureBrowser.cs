/*
 * Shows rows of a DataTable, each read through its name and src columns, using user templates. In
 * Picture mode it shows one Picture container for the row at CurrentPictureIndex, with optional
 * previous and next buttons. In Miniature mode it shows one Picture container per row. Optional
 * header and footer panels surround either mode. DataBind records the row count in PictureCount
 * and rebuilds the children. The buttons post back "next" or "previous", which RaisePostBackEvent
 * turns into the OnNext or OnPrevious events, leaving any index change to the page's handlers.
 * Mode, index, count and navigator flag live in ViewState, while the DataSource and templates are
 * plain fields.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Data;

namespace aspnet20_cs_outils
{
	/// <summary>
	/// Navigateur d'images
	/// </summary>
	/// 
	[ ToolboxData("<{0}:PictureBrowser runat=server></{0}:PictureBrowser>"), 
		PersistChildren(true),  
		Designer(typeof(PictureBrowserDesigner))] 
	public class PictureBrowser : WebControl, INamingContainer, IPostBackEventHandler
	{
		#region Variables membres
		/// <summary>
		/// The table is not kept in ViewState, so it is null on a postback until the page assigns
		/// it again.
		/// </summary>
		private DataTable dataSource;					// Datasource du control
		private ITemplate headerTemplate;				// Template d'entête
		private ITemplate footerTemplate;				// Template de Pied de page
		private ITemplate miniTemplate;					// Template des minitatures
		private ITemplate pictureTemplate;				// Template de l'image principale
		#endregion Variables Membres

		#region Propriétés
		public int PictureCount
		{
			get {
				if (ViewState["PictureCount"] != null)
					return (int)ViewState["PictureCount"];
				else
					return 0;
			}
			set {
				ViewState["PictureCount"] = value;			
			}
		}
		/// <summary>
		/// Set PictureCount first: the setter clamps to the range 0 to PictureCount - 1. With 5
		/// pictures, 7 becomes 4 and -2 becomes 0. With a count of 0, any value ends as 0.
		/// </summary>
		public int CurrentPictureIndex
		{
			get {
				if (ViewState["CurrentPictureIndex"] != null) 
					return (int)ViewState["CurrentPictureIndex"];
				else
					return 0;
			}
			set {
				if (value >= PictureCount)
					value = PictureCount - 1;
				if (value < 0)
					value = 0;
				ViewState["CurrentPictureIndex"] = value;
			}
		}
		public enum PictureMode  : int 
		{
			Miniature,
			Picture
		}
		/// <summary>
		/// Defaults to showing a single picture when no mode was stored.
		/// </summary>
		public PictureMode Mode
		{
			get {
				if (ViewState["PictureMode"] != null) 
					return (PictureMode)ViewState["PictureMode"]; 
				else 
					return PictureMode.Picture;
			}
			set {
				ViewState["PictureMode"] = value;
			}
		}
		public bool DisplayNavigator
		{
			get {
				if (ViewState["DisplayNavigator"] != null) 
					return (bool)ViewState["DisplayNavigator"]; 
				else 
					return true;
			}
			set {
				ViewState["DisplayNavigator"] = value;
			}
		}
		public DataTable DataSource
		{
			get {return dataSource; }
			set {dataSource = value; }
		}		
		#endregion Propriétés

		#region ASP.NET
		public PictureBrowser()
		{
		}
		#endregion ASP.NET

		#region Templates ASP.NET
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate HeaderTemplate
		{
			get { return headerTemplate; }
			set { headerTemplate = value; }
		}
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate FooterTemplate
		{
			get { return footerTemplate; }
			set { footerTemplate = value; }
		}
		/// <summary>
		/// Declaring Picture as the container lets markup inside the template bind to the row's
		/// Name, Src and PictureIndex.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(Picture))]
		public ITemplate MiniTemplate
		{
			get { return miniTemplate; }
			set { miniTemplate = value; }
		}
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(Picture))]
		public ITemplate PictureTemplate
		{
			get { return pictureTemplate; }
			set { pictureTemplate = value; }
		}
		#endregion

		#region méthodes protected et private
		/// <summary>
		/// Clearing first lets DataBind rebuild the tree without leaving duplicate children from an
		/// earlier pass.
		/// </summary>
		protected override void CreateChildControls() 
		{
			// reconstruction du control
			Controls.Clear();

			// header
			if (HeaderTemplate != null) 
			{
				Panel header = new Panel();
				this.HeaderTemplate.InstantiateIn(header);
				Controls.Add(header);
			}

			// Affichage en mode image simple
			if (Mode == PictureMode.Picture)
			{
				// generation des boutons de navigation
				if (DisplayNavigator == true)
				{
					string script;
					Literal lnext, lprev, lempty;
					// {0} is the postback script carrying "next", and {1} is the control ID used
					// to name the button.
					script = string.Format("<input type=\"button\" name=\"{1}_next\" value=\"Image Suivante\" onclick=\"{0}\">", Page.GetPostBackEventReference(this, "next"), ID);
					lnext = new Literal();
					lnext.Text = script;
				
					script = string.Format("<input type=\"button\" name=\"{1}_prev\" value=\"Image Précédente\" onclick=\"{0}\">", Page.GetPostBackEventReference(this, "previous"), ID);
					lprev = new Literal();
					lprev.Text = script;
				
					lempty = new Literal();
					lempty.Text = "<br><br>";

					// Added in this order, the previous button renders before the next button,
					// followed by two line breaks.
					Controls.Add(lprev);
					Controls.Add(lnext);
					Controls.Add(lempty);

				}

				// Picture principale
				if  (DataSource != null && pictureTemplate != null)
				{
					// Rows[CurrentPictureIndex] throws on an empty table or an out-of-range index.
					// The catch then leaves out the main picture. A non-string name or src column
					// yields null.
					try 
					{
						DataRow dr = DataSource.Rows[CurrentPictureIndex];
						Picture p = new Picture(dr["name"] as string, dr["src"] as string, CurrentPictureIndex);
						this.PictureTemplate.InstantiateIn(p);
						Controls.Add(p);
					}
					catch 
					{
						// Pas de nombre fait foi
					}
				}
			}

			// Affichage en mode miniatures
			if (Mode == PictureMode.Miniature)
			{
				// Miniature
				if  (DataSource != null && MiniTemplate != null)
				{                
					// counter gives each miniature its row position as PictureIndex, so a template
					// can tell the rows apart.
					int counter = 0;
					foreach (DataRow dr in DataSource.Rows) 
					{
						Picture p = new Picture(dr["name"] as string, dr["src"] as string, counter);
						this.MiniTemplate.InstantiateIn(p);
						Controls.Add(p);

						counter ++;
					}
				}
			}

			// footer
			if (FooterTemplate != null) 
			{
				Panel footer = new Panel();
				this.FooterTemplate.InstantiateIn(footer);
				Controls.Add(footer);
			}
		}
		#endregion 

		#region Méthodes Publiques
		/// <summary>
		/// Returns early without a DataSource, leaving PictureCount and the existing children
		/// unchanged.
		/// </summary>
		public override void DataBind() 
		{
			if (DataSource == null) 
				return;

			PictureCount = DataSource.Rows.Count;

			// Resetting the flag makes EnsureChildControls call CreateChildControls again with the
			// new data. base.DataBind then evaluates the binding expressions in the freshly
			// instantiated templates.
			ChildControlsCreated = false;
			EnsureChildControls();
			base.DataBind();
		}
		#endregion

		#region Evènements
		public event EventHandler OnNext;
		public event EventHandler OnPrevious;
		#endregion

		#region IPostBackEventHandler Members

		/// <summary>
		/// Only raises the events; CurrentPictureIndex is not changed here. Unknown arguments are
		/// ignored.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			switch(eventArgument)
			{
				case "next":
					if (OnNext != null)
						OnNext(this, EventArgs.Empty);
					break;

				case "previous":
					if (OnPrevious != null)
						OnPrevious(this, EventArgs.Empty);
					break;
			}
		}
		#endregion

	}


	/// <summary>
	/// Naming container for one row, giving each template instance its own ID scope and exposing
	/// the row's values to binding expressions.
	/// </summary>
	public class Picture : WebControl, INamingContainer
	{
		private string name;
		private string src;
		private int pictureIndex;

		public Picture(string name, string src, int index)
		{
			this.Name = name;
			this.Src = src;
			pictureIndex = index;
		}

		public int PictureIndex
		{
			get { return pictureIndex ;}
			set { pictureIndex = value; }
		}
		public string Src
		{
			get { return src ;}
			set { src = value; }
		}
		public string Name
		{
			get { return name ;}
			set { name = value; }
		}

	}


	public class PictureBrowserDesigner : ControlDesigner  
	{
		/// <summary>
		/// The designer shows a fixed placeholder instead of rendering templates at design time.
		/// </summary>
		public override string GetDesignTimeHtml()
		{
			return "<span>Catalogue d'images</span>";
		}
	}
}
