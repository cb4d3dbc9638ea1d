/*
 * Shows the provider hierarchy from Global.Providers as a tree, with an info bar under it that
 * names the current node. One shared instance is built on first access, and its constructor fills
 * the tree by recursing from parent id 0. Tapping a node, or pressing Return on it, opens or
 * closes a node that has children. On a node without children it passes that node's Provider to
 * the handler set through ProviderSelectedHandler. The menu switches between the user's own region
 * and all regions, stores that choice in the user config and reloads the tree from the server; it
 * can also open a search screen that hands a provider to the same handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Interface.PPC;

namespace IXTADOR.Interface.PPC.PaymentController
{
	/// <summary>
	/// Выводит структуру провайдеров
	/// </summary>
	public class ProvidersTreeView : TypicalScreen, IAScreenable, ISipScreenable
	{
		/// <summary>
		/// Called with the chosen Provider as sender and EventArgs.Empty. While it is null,
		/// choosing a provider does nothing.
		/// </summary>
		private EventHandler providerSelectedHandler;

		private static ProvidersTreeView instance;

		private Control contents = new Control();

		private TreeViewBonus treeView = new TreeViewBonus();

		private InfoBar info = new InfoBar();

		private MenuItem additionalMenu = null;

		private ArrangementControl buttons = null;

		/// <summary>
		/// Read once when the view is built, then passed to GetServerProviders on every reload, so
		/// the server list matches the chosen region mode.
		/// </summary>
		private bool regionShared = Global.User.Config.showSharedRegion;

		private CheckableMenuItem miAllRegions = new CheckableMenuItem();

		private CheckableMenuItem miMyRegion = new CheckableMenuItem();

		/// <summary>
		/// Экземпляр представления
		/// </summary>
		public static ProvidersTreeView Instance
		{
			get
			{
				// If the constructor throws, the catch discards the exception and the field stays
				// null. This call then returns null, and the next access tries to build the view
				// again.
				if (ProvidersTreeView.instance == null)
				{
					try
					{
						Cursor.Current = Cursors.WaitCursor;
						Cursor.Show();
						ProvidersTreeView.instance = new ProvidersTreeView();
					}
					catch
					{
					}
					finally
					{
						Cursor.Current = Cursors.Default;
					}
				}
				return ProvidersTreeView.instance;
			}
		}

		protected ProvidersTreeView()
		{
			// The tree and the info bar share one contents control; OnResize gives them their
			// places.
			this.contents.Controls.Add(this.treeView);
			this.contents.Controls.Add(this.info);

			this.treeView.Font = VisualStyle.PlainTextFont;
			
			this.treeView.ShowLines = false;
			this.treeView.ShowPlusMinus = false;
			this.treeView.ShowRootLines = true;
			this.treeView.Indent = 25;
			
			// обработчики событий
			this.treeView.NodeMouseClick += this.treeView_NodeMouseClick;
			this.treeView.AfterSelect += this.treeView_AfterSelect;
			this.treeView.AfterExpand += this.treeView_AfterExpand;
			this.treeView.AfterCollapse += this.treeView_AfterCollapse;
			this.treeView.KeyUp += this.treeView_KeyUp;

			// перегрузим иконки
			this.treeView.ImageList = new ImageList();
			// Order of adding sets the image index: 0 is the folder image and 1 is the provider
			// image, as PopulateNode expects.
			this.treeView.ImageList.Images.Add(ResourceManager.LoadBitmap("folder.gif"));
			this.treeView.ImageList.Images.Add(ResourceManager.LoadBitmap("provider.gif"));

			// построим дерево
			this.PopulateTree();
		}

		private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			this.ShowInfoText(e.Node);
			this.OnActivate(e.Node);
		}

		private void treeView_AfterCollapse(object sender, TreeViewEventArgs e)
		{
			this.ShowInfoText(e.Node);
		}

		private void treeView_AfterExpand(object sender, TreeViewEventArgs e)
		{
			this.ShowInfoText(e.Node);
		}

		private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			this.ShowInfoText(e.Node);
		}

		/// <summary>
		/// Выводит дополнительную информацию об узле
		/// </summary>
		private void ShowInfoText(TreeNode node)
		{
			string ifText = string.Empty;
			// With no node given, the first root node is described; an empty fullName falls back
			// to the short name. Every node's Tag must be a Provider, which PopulateNode
			// guarantees.
			if (node == null)
			{
				if (this.treeView.Nodes.Count > 0)
				{
					ifText = ((Provider)this.treeView.Nodes[0].Tag).fullName;

					if (ifText == string.Empty)
						ifText = ((Provider)this.treeView.Nodes[0].Tag).name;
				}
			}
			else
			{
				ifText = ((Provider)node.Tag).fullName;
				// берем из списка
				if (ifText == string.Empty)
					ifText = node.Text;
			}
			this.info.Info = ifText;
		}

		/// <summary>
		/// Нажатия на боковых кнопках
		/// </summary>
		private void treeView_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				// эмулируем сенсорное действие
				this.OnActivate(this.treeView.SelectedNode);
			}
		}

		/// <summary>
		/// Активация узла
		/// </summary>
		private void OnActivate(TreeNode n)
		{
			if (n == null)
				return;

			// The test is on loaded children, not on isDir. A folder with no children is therefore
			// treated like a provider and reported to the handler.
			if (n.Nodes.Count > 0)
			{
				// древовидный
				n.Toggle();
				n.EnsureVisible();
			}
			
			else
			{
				// конечный узел
				if (this.providerSelectedHandler != null)
					this.providerSelectedHandler((Provider)n.Tag, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Рекурсивное построение дерева провайдеров
		/// </summary>
		private void PopulateTree()
		{
			// время построения дерава
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				Cursor.Show();
				// BeginUpdate holds back repainting while the whole tree is cleared and rebuilt,
				// and EndUpdate draws it once.
				this.treeView.BeginUpdate();
				this.treeView.Nodes.Clear();
				
				// A null parent stands for the top level, whose providers are looked up under id
				// 0.
				this.PopulateNode(null);
				
				this.treeView.EndUpdate();
				if (this.treeView.Nodes.Count > 0)
					this.treeView.SelectedNode = this.treeView.Nodes[0];
				
				this.treeView.Focus();
				this.ShowInfoText(null);
			}
			catch (Exception e)
			{
				Global.Log(this, e, "Ошибка при построении дерева провайдеров");
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Рекурсивное построение дочерних ветвей
		/// </summary>
		private void PopulateNode(TreeNode node)
		{
			// идентификатор компании
			int id = 0;
			try
			{
				// The parent's provider id picks which children GetProviders returns; the top
				// level uses 0.
				id = (node == null) ? 0 : ((Provider)node.Tag).id;
			}
			catch (Exception e)
			{
				Global.Log(this, e, "Ошибка в структуре XML списка провайдеров");
				id = 0;
			}
			
			// построим список на глубине
			TreeNode child;
			// Depth-first: each child's whole subtree is built before its next sibling is added,
			// so the recursion depth equals the tree depth.
			foreach (Provider p in Global.Providers.GetProviders(id))
			{
				child = new TreeNode(p.name);
				child.Tag = p;
				if (p.isDir)
				{
					child.ImageIndex = 0;
					child.SelectedImageIndex = 0;
				}
				else
				{
					child.ImageIndex = 1;
					child.SelectedImageIndex = 1;
				}

				if (node != null)
					node.Nodes.Add(child);
				else
					this.treeView.Nodes.Add(child);

				// рекурсия
				this.PopulateNode(child);
			}
		}

		#region Внешний интерфейс

		/// <summary>
		/// Обработчик внешнего события: выбран провайдер
		/// </summary>
		public EventHandler ProviderSelectedHandler
		{
			set
			{
				this.providerSelectedHandler = value;
			}
		}

		/// <summary>
		/// Обработчик доменного меню
		/// </summary>
		private void OnAllRegions(object sender, EventArgs e)
		{
			// The flag goes both to the field used for reloading and to the user config, which
			// OnShow reads for the check marks. The tree is then fetched again with the new mode.
			Global.User.Config.showSharedRegion = this.regionShared = true;
			OnUpdateProviders(null, EventArgs.Empty);
		}

		/// <summary>
		/// Обработчик доменного меню
		/// </summary>
		private void OnMyRegion(object sender, EventArgs e)
		{
			Global.User.Config.showSharedRegion = this.regionShared = false;
			OnUpdateProviders(null, EventArgs.Empty);
		}

		/// <summary>
		/// Обработчик доменного меню
		/// </summary>
		private void OnUpdateProviders(object sender, EventArgs e)
		{
			// новое дерево провайдеров
			ProviderTree tTree = new ProviderTree();
			// обновим дерево
			tTree.GetServerProviders(
				new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
				delegate(object o, ProtocolResultEventArgs pe)
				{
					// Only a reply that is both OK and result code 0 replaces, saves and redraws
					// the provider tree. The server's message is shown in every case.
					if (pe.ProtocolState == ProtocolState.OK &&
						pe.ResultCode == 0)
					{
						Global.Providers = tTree;
						Storage.Save(Global.Providers);
						this.PopulateTree();
					}
					ScreenManager.ShowMessageBox(pe.Message);
				},
				this.regionShared
			);
		}

		#endregion


		#region TypicalScreen

		public void OnShow()
		{
			this.treeView.Focus();
			if (this.treeView.Nodes.Count > 0)
			{
				// Each time the screen is shown, the selection returns to the first root node and
				// the info bar follows it.
				this.treeView.SelectedNode = this.treeView.Nodes[0];
				ShowInfoText(this.treeView.SelectedNode);
			}
			else
			{
				ShowInfoText(null);
			}

			// The two region items are kept as opposites, both taken from the stored setting.
			miMyRegion.Checked = !Global.User.Config.showSharedRegion;
			miAllRegions.Checked = Global.User.Config.showSharedRegion;
		}

		public bool HandleSip
		{
			get
			{
				return false;
			}
		}

		public override MainMenu Menu
		{
			get
			{
				// The menu is built only on the first call. Later calls return base.Menu without
				// adding the items again.
				if (this.additionalMenu == null)
				{
					this.additionalMenu = new MenuItem();
					this.additionalMenu.Text = "Меню";
					this.miMyRegion.Text = "Мой регион";
					this.miMyRegion.Checked = !Global.User.Config.showSharedRegion;
					this.miMyRegion.Click += this.OnMyRegion;
					this.additionalMenu.MenuItems.Add(miMyRegion);
					this.miAllRegions.Text = "Вывести все";
					this.miAllRegions.Click += this.OnAllRegions;
					this.additionalMenu.MenuItems.Add(miAllRegions);
					// разделитель
					MenuItem splitter = new MenuItem();
					// A MenuItem whose text is "-" is drawn as a separator line.
					splitter.Text = "-";
					this.additionalMenu.MenuItems.Add(splitter);

					MenuItem mi_refresh_provider = new MenuItem();
					mi_refresh_provider.Text = "Обновить список";
					mi_refresh_provider.Click += this.OnUpdateProviders;
					this.additionalMenu.MenuItems.Add(mi_refresh_provider);
					// разделитель
					splitter = new MenuItem();
					splitter.Text = "-";
					this.additionalMenu.MenuItems.Add(splitter);

					// поиск провайдера
					MenuItem searchMi = new MenuItem();
					searchMi.Text = "Поиск провайдера";
					searchMi.Click += delegate(object o, EventArgs e)
					{
						ProviderSearcher ps = new ProviderSearcher();
						ps.ProviderFound += delegate(Provider p)
						{
							if (providerSelectedHandler != null)
							{
								providerSelectedHandler(p, EventArgs.Empty);
								// The handler is cleared after the first found provider. After
								// that, later searches and choices in the tree do nothing until a
								// new handler is set.
								providerSelectedHandler = null;
							}
						};
						ScreenManager.GoForward(ps);
					};
					this.additionalMenu.MenuItems.Add(searchMi);
					
					// добавляем к базовому
					base.Menu.MenuItems.Add(additionalMenu);
				}
				
				return base.Menu;
			}
		}

		public override string HeaderText
		{
			get
			{
				return "Выберите оператора";
			}
			set
			{
			}
		}

		protected override ArrangementControl Buttons
		{
			get
			{
				return this.buttons;
			}
		}

		protected override Control Contents
		{
			get
			{
				return this.contents;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			// смена размеров экрана: уменьшаем высоту treeView и перемещаем ниже info
			this.info.Bounds = new Rectangle(
				0,
				this.Contents.ClientRectangle.Bottom - this.info.Height,
				this.Contents.ClientRectangle.Width,
				this.info.Height
			);

			this.treeView.Bounds = new Rectangle(
				0,
				0,
				this.Contents.ClientRectangle.Width,
				this.info.Top
			);
		}

		public override ContentsResizeMode ResizeMode
		{
			get
			{
				return ContentsResizeMode.None;
			}
			set
			{
			}
		}

		#endregion
	}
}
