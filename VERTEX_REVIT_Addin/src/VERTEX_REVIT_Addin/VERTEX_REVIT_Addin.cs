/*
 * Connects the search form to Revit through a Request that carries a folder path and a cancel
 * flag, both changed with Interlocked calls. The form stores the folder and raises the external
 * event, and Revit then calls Execute. Execute takes the folder, loads each file's IFC data into
 * the document, deletes the file, updates the form's progress and closes the form. App adds a
 * ribbon button at startup, rebuilds the configuration on each read of Config, opens a form only
 * when none is live and closes both forms at shutdown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using ZenviNia.Ifc;
using Newtonsoft.Json;
using Path = System.IO.Path;

namespace VERTEX_REVIT_Addin
{
	public class RequestHandler : IExternalEventHandler
	{
		private readonly System.Windows.Forms.Form handlerForm;
		public Request Request { get { return _request; } }
		/// <summary>
		/// Reading Json takes the payload and empties it, so a second read for the same request
		/// returns "".
		/// </summary>
		public string Json { get { return _request.Take(); } }

		private Request _request = new Request();

		/// <summary>
		/// 线程名称		
		/// </summary>
		/// <returns></returns>
		public string GetName()
		{
			return "Event_Form";
		}

		/// <summary>
		/// 导入SMAT进Revit模型
		///		同时受限Revit Event， 不能使用线程
		/// </summary>
		/// <param name="uiapp"></param>
		public void Execute(UIApplication uiapp)
		{
			try
			{
				// An empty folder value means nothing is pending, and only the finally block runs.
				string folder = Json;
				if (!string.IsNullOrEmpty(folder))
				{
					var progressBar = handlerForm.Controls.Find("progressBar1", true).FirstOrDefault() as ProgressBar;
					var progressLabel = handlerForm.Controls.Find("label1", true).FirstOrDefault() as Label;

					//SEGMENTED IFCfolder Importer
					var files = Directory.GetFiles(folder);
					var fileCount = files.Count();


					foreach (var file in files)
					{
						using (StreamReader sr = new StreamReader(file))
						{
							string s = sr.ReadToEnd();
							DatabaseIfc database = new DatabaseIfc();
							database.ReadJSON(Newtonsoft.Json.Linq.JObject.Parse(s));
							string errorMessage = "";
							UpdateSymbolFromFile.LoadTypeProductsIntoDocument(database, uiapp, ref errorMessage, true, Path.GetTempPath());

						}

						File.Delete(file);
						--fileCount;
						// The bar counts down the files left while the label counts up: with 3
						// files, after the first the bar shows 2 and the label reads "Converted 1
						// model(s)".
						progressBar.Value = fileCount;

						// 更新进度条
						progressLabel.Text = $"Converted {files.Count() - fileCount} model(s)";
						// Update repaints at once, because this loop does not return to the
						// message loop until every file is done.
						handlerForm.Update();
					}
				}
			}
			finally
			{
				// The form closes whether the import succeeds or throws, and its OnFormClosed then
				// disposes the external event.
				handlerForm.Close();
			}

		}

		public RequestHandler(System.Windows.Forms.Form form)
		{
			handlerForm = form;
		}
	}

	public class Request
	{
		/// <summary>
		/// To take a request with paylod
		/// </summary>
		/// <returns></returns>
		public string Take()
		{
			// Returns the payload and resets it to "" in one atomic step, so each payload is
			// handed out once.
			return Interlocked.Exchange(ref _requestId, "");
		}

		/// <summary>
		/// Make request with payload
		/// </summary>
		/// <param name="json"></param>
		public void Make(string json)
		{
			// Overwrites any payload not yet taken.
			Interlocked.Exchange(ref _requestId, json);
		}

		public bool isCancelled()
		{
			// Comparing with 0 and writing back 0 only when it is 0 acts as an atomic read of the flag.
			return Convert.ToBoolean(Interlocked.CompareExchange(ref _CancelLoadingToken, 0, 0));
		}

		/// <summary>
		/// 取消加载
		/// </summary>
		internal void MarkCancelled()
		{
			// Stores 1, and nothing resets it; a cancelled Request stays cancelled, and each new
			// SearchForm brings a fresh handler and Request.
			Interlocked.Exchange(ref _CancelLoadingToken, Convert.ToInt32(true));
		}

		/// <summary>
		/// 可以取消加载的线程
		/// </summary>
		private int _CancelLoadingToken = Convert.ToInt32(false);

		/// <summary>
		/// 上一个任务ID或外部连接点ID
		/// </summary>
		private string _requestId = "";
	}

	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
	[Autodesk.Revit.Attributes.Journaling(Autodesk.Revit.Attributes.JournalingMode.NoCommandData)]
	public class App : IExternalApplication
	{
		internal static App Instance;

		private SearchForm AppForm;
		private BatchGenerateForm BatchForm;


		public static JsonSerializerSettings jsonSerializerSettings;

		public static string configFilePath = "";
		public static string configRevitVersion = "";
		/// <summary>
		/// Each read builds a new object from defaults or, when the file exists, entirely from its
		/// JSON, then adds the add-in's write time and version and the Revit version, so file edits
		/// apply to the next form opened.
		/// </summary>
		public static velvaRixConfig Config
		{
			get
			{
				// 最小配置
				var config = new velvaRixConfig();

				// 支持URL配置
				if (File.Exists(configFilePath))
				{
					using (StreamReader sr = new StreamReader(configFilePath))
					{
						config = JsonConvert.DeserializeObject<velvaRixConfig>(sr.ReadToEnd());
						// Rewrites a placeholder in folderTemplate as the %USERPROFILE%
						// environment variable token.
						config.folderTemplate = config.folderTemplate.Replace(@"%constraintsUserProfile%", @"%USERPROFILE%");

					}
				}

				config.addinAssemblyDate = System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location).ToString();
				config.addinAssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
				config.RevitAssemblyVersion = configRevitVersion;

				return config;
			}
		}

		/// <summary>
		/// To hook into Revit and add our process.
		/// </summary>
		/// <param name="application"></param>
		/// <returns></returns>
		public Result OnStartup(UIControlledApplication application)
		{
			AppForm = null;
			BatchForm = null;
			Instance = this;

			AddinRegistrar.RegisterForLatestVersion("ADDIN_PLACEHOLDER");

			// 加载Ruvit API配置文件
			configRevitVersion = application.ControlledApplication.VersionNumber;


			jsonSerializerSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented, };

			configFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "vertex_config.json");

			// 选项卡名称
			string tabName = "TEST";

			// 工具名称
			string panelName = "velvaRix";
			// Tab术语统一为Ribbon
			#region Ribbon
			// 判断选项卡存在
			Autodesk.Windows.RibbonControl ribbon = Autodesk.Windows.ComponentManager.Ribbon;
			Autodesk.Windows.RibbonTab tabToExtend = null;
			// Tab Ids are compared ignoring case and a found tab is reused rather than created
			// again; panels below are matched by exact name.
			foreach (Autodesk.Windows.RibbonTab tab in ribbon.Tabs)
			{
				if (string.Compare(tab.Id, tabName, true) == 0)
				{
					tabToExtend = tab;
					MessageBox.Show($"Tab found! {tabName}");
					break;
				}
			}

			// 仅当Tab不存在时创建
			if (tabToExtend == null)
			{
				application.CreateRibbonTab(tabName);
			}


			RibbonPanel panel = null;
			// 判断选项卡下面的面板(Panel)是否存在
			foreach (RibbonPanel rp in application.GetRibbonPanels(tabName))
			{
				if (rp.Name == panelName)
				{
					panel = rp;
					MessageBox.Show($"Panel found! {panelName}");
					break;
				}
			}

			// 设置属于Revit面板，而非VERTEX字段
			if (panel == null)
				panel = application.CreateRibbonPanel(tabName, panelName);
			#endregion

			#region 按钮A：搜索按钮
			// Clicking the button runs the command class named in the last argument, from this
			// assembly.
			PushButtonData pushButtonData = new PushButtonData("private.appOpenConfiguration", "Configure PrivateDataSource", System.Reflection.Assembly.GetExecutingAssembly().Location, "VERTEX_REVIT_Addin.UpdateSymbolFromDB");


			// 图标
			IntPtr hBitmap32 = wellaRo.Properties.Resources.AddinIcon32.GetHbitmap();
			IntPtr hBitmap16 = wellaRo.Properties.Resources.AddinIcon16.GetHbitmap();
			pushButtonData.LargeImage = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap32, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
			pushButtonData.Image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap16, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

			// 按钮提示
			pushButtonData.ToolTip = "Add/Manage third-party BIM 360 sources like Grasshopper, PlanGrid, and others!";
			panel.AddItem(pushButtonData);
			#endregion

			return Result.Succeeded;
		}

		/// <summary>
		/// Revit退出时同时退出Dialog
		/// </summary>
		/// <param name="application"></param>
		/// <returns></returns>
		public Result OnShutdown(UIControlledApplication application)
		{
			// Closing a visible SearchForm also cancels any polling it still runs.
			if (AppForm != null)
			{
				if (AppForm.Visible) AppForm.Close();
			}
			if (BatchForm != null)
			{
				if (BatchForm.Visible)
					BatchForm.Close();
			}
			return Result.Succeeded;
		}


		/// <summary>
		/// 搜索功能
		/// </summary>
		public void ShowSearchForm()
		{
			// When a live form exists, the call does nothing, even if that form is behind other
			// windows.
			if (AppForm == null || AppForm.IsDisposed)
			{
				AppForm = new SearchForm(Config);
				AppForm.Show();
			}
		}

		/// <summary>
		/// 重复连接点更新功能
		/// </summary>
		public void ShowBatchGenerateForm()
		{
			if (BatchForm == null || BatchForm.IsDisposed)
			{
				BatchForm = new BatchGenerateForm(Config, "");
				BatchForm.Show();
			}
		}


		/// <summary>
		/// 相当于异步调用执行完成UpdateSymbolFromFile
		/// </summary>
		public void WakeFormUp()
		{
			// Turns the search form's controls back on after makeRequest turned them off.
			if (AppForm != null)
			{
				AppForm.EnableControls();
			}
		}
	}
}
