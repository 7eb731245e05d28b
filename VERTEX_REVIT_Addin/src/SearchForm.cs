/*
 * Shows a search page in an embedded browser and polls an API until a reported number of JSON
 * results has been saved to a temporary folder, then hands that folder to Revit for import. The
 * constructor builds the page address, empties the folder and starts the polling loop. The loop
 * ends when the handler's shared Request is cancelled or the count is reached. On completion,
 * makeRequest stores the folder path in that Request and raises the external event, and the
 * handler imports the files and closes this form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using VERTEX_REVIT_Addin;
using Path = System.IO.Path;

internal class SearchForm : Form
{
	/// <summary>
	/// Cleared once polling ends, so OnFormClosed only cancels a Request that is still being
	/// polled.
	/// </summary>
	private RequestHandler handler;
	private Autodesk.Revit.UI.ExternalEvent exEvent;
	private readonly velvaRixConfig config;
	/// <summary>
	/// One ID per form, sent to the page and used as the whole API query, so both sides refer to
	/// the same search.
	/// </summary>
	private readonly Guid _requestID;
	private string tempFolder;

	private System.ComponentModel.IContainer components = null;
	private WebBrowser webBrowser;
	private ProgressBar progressBar1;
	private Label label1;

	#region BROWSER-PROGRESS BAR METHODS

	/// <summary>
	/// 主要逻辑：
	/// 1.触发Revit请求，处理交互逻辑；
	/// 2.开启异步启动进度条；
	/// </summary>
	/// <param name="config"></param>
	public SearchForm(velvaRixConfig config)
	{
		// SearchForm 初始化
		InitializeComponent();

		// 请求相关初始化
		handler = new RequestHandler(this);
		exEvent = Autodesk.Revit.UI.ExternalEvent.Create(handler);
		_requestID = Guid.NewGuid();

		// 配置文件
		this.config = config;

		string navUrl = string.Empty;
		try
		{
			// 支持端口传入
			UriBuilder builder = new UriBuilder();
			var param = HttpUtility.ParseQueryString(builder.Query);
			// Only the host of appURL is kept; the port comes from appPort when it parses as an
			// integer, and the path from appPathSearch.
			if (int.TryParse(this.config.appPort, out int port)) builder.Port = port;
			builder.Host = new Uri(this.config.appURL).Host;

			builder.Path = this.config.appPathSearch;

			// 导航URL 必需参数
			param["RequestID"] = _requestID.ToString();
			// 浏览器-C#消息通信
			param["addinVersion"] = this.config.addinAssemblyVersion;
			param["addinBuildDate"] = this.config.addinAssemblyDate;
			param["revitVersion"] = this.config.RevitAssemblyVersion;
			builder.Query = param.ToString();

			// 导航组件
			navUrl = builder.Uri.ToString();
			webBrowser.Navigate(navUrl);

			// 创建 temp IFC 文件目录
			tempFolder = Path.Combine(Path.GetTempPath(), "velvaRix");
			// Emptied first because the handler imports every file in this folder, so leftovers
			// from an earlier search would be imported too.
			if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
			// 清空临时存储文件
			Array.ForEach(Directory.GetFiles(tempFolder), File.Delete);
			// 开始搜索
			DownloadFilesAsync(this.config, _requestID);
		}
		catch (Exception e)
		{
			// Polling starts only if every earlier step succeeded; navUrl is still empty here when
			// the failure came before the address was built.
			MessageBox.Show($"未正常加载velvaRix搜索引擎：\n" +
							$"1.确认已安装velvaRix Connect:\n" +
							$"2.确认操作系统已安装WebView2:https://go.microsoft.com/fwlink/p/?LinkId=2124703\n" +
							$"3.检查配置文件：{navUrl}\n{e.Message}");
		}
	}

	/// <summary>
	/// 创建异步搜索线程；线程中包括轮询逻辑。
	/// </summary>
	/// <param name="config"></param>
	/// <param name="_requestID"></param>
	public async void DownloadFilesAsync(velvaRixConfig config, Guid _requestID)
	{
		// URL Path 百分编码
		string jsonResultUrl = string.Empty;

		// 支持端口传入
		UriBuilder builder = new UriBuilder();
		builder.Port = int.TryParse(config.apiPort, out int port) ? port : builder.Port;
		builder.Host = new Uri(config.apiURL).Host;

		var param_return = HttpUtility.ParseQueryString(builder.Query);
		var param_total = HttpUtility.ParseQueryString(builder.Query);
		builder.Path = config.apiPathSearchReturn;
		// The freshly parsed collections are empty and print as empty text, so each query is the
		// request ID alone.
		builder.Query = param_return + _requestID.ToString();
		jsonResultUrl = builder.Uri.ToString();

		builder.Query = param_total + this._requestID.ToString();
		var jsonTotalUrl = builder.Uri.ToString();

		try
		{
			int _total = 0;
			int currentIndex = 0;

			// 轮询开始
			using (HttpClient client = new HttpClient())
			{
				// 未取消，持续轮询
				while (!handler.Request.isCancelled())
				{
					// Asks for the total once a second; a reported 0 keeps the loop here, and a
					// body that is not an integer throws to the outer catch, which cancels the
					// request.
					if (_total == 0)
					{
						// 查询查询总数URL。
						var res = await client.GetAsync(jsonTotalUrl);
						if (res.StatusCode == HttpStatusCode.OK)
						{
							using (var resContent = res.Content)
							{
								var total = await resContent.ReadAsStringAsync();
								if (!string.IsNullOrEmpty(total))
								{
									_total = Convert.ToInt32(total);
									this.progressBar1.Maximum = _total;
									this.progressBar1.Minimum = 0;
									this.progressBar1.Value = 0;
									this.progressBar1.Visible = true;
								}
							}
						}
						// 延时1秒
						await Task.Delay(1000);
					}
					// 当前完成了几个
					else if (currentIndex < _total)
					{
						// 一次smat解析完成。
						// 1. 保存为Stream数据
						// 2. 轮询队列（共计需要生成几个）、当前已完成几个
						var res_return = await client.GetAsync(jsonResultUrl);
						// Each OK response with a JSON object counts as one result: with a total
						// of 3, the third one shows "Completed 3 of 3" and the next pass takes the
						// import branch.
						if (res_return.StatusCode == HttpStatusCode.OK)
						{
							using (var resContent = res_return.Content)
							{
								var jsonString = await resContent.ReadAsStringAsync();
								if (!string.IsNullOrEmpty(jsonString))
								{
									// A body that fails to parse is dropped without advancing
									// currentIndex, so that result is polled again a second later.
									try
									{
										// 写入文件
										using (var sw = new StreamWriter(Path.Combine(tempFolder, "VERTEX_JSON_TEMP" + DateTime.UtcNow.ToString("yyyy_MM_dd_hh_mm_ss_ffff") + ".json")))
										{
											var jobject = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
											sw.Write(Newtonsoft.Json.JsonConvert.SerializeObject(jobject, new Newtonsoft.Json.JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented }));
										}

										currentIndex++;
										this.label1.Text = $"Completed {currentIndex} of {_total}";
										this.progressBar1.Value = currentIndex;
									}
									catch (Exception e)
									{

									}
								}
							}
						}
						// 延时1秒
						await Task.Delay(1000);
					}
					else
					{
						// 已完成，导入
						this.label1.Text = $"Starting Revit Instance . . .";
						// The payload is the folder path, not JSON, and break makes sure the
						// import is requested once.
						makeRequest(tempFolder);
						break;
					}
				}
			}
		}
		catch (Exception e)
		{
			MessageBox.Show(e.Message + Environment.NewLine + e.InnerException?.Message + Environment.NewLine + jsonResultUrl);
			if (handler != null) handler.Request.MarkCancelled();
		}
		handler = null;
	}

	#endregion

	#region FORM 方法

	/// <summary>
	/// 执行请求逻辑
	/// </summary>
	/// <param name="payload"></param>
	private void makeRequest(string payload)
	{
		Request request = this.handler.Request;
		request.Make(payload);
		exEvent.Raise();
		DisableForm();
	}

	/// <summary>
	/// 关闭Form表单
	/// </summary>
	private void DisableForm()
	{
		SetForm(false);
	}

	private void SetForm(bool state)
	{
		foreach (Control c in this.Controls)
		{
			c.Enabled = state;
		}
	}

	public void EnableControls()
	{
		SetForm(true);
	}

	/// <summary>
	/// Closing while polling marks the Request cancelled so the loop exits at its next check;
	/// exEvent is cleared after disposal so a second close skips it.
	/// </summary>
	protected override void OnFormClosed(FormClosedEventArgs e)
	{
		// Revit Active Document is still there
		if (this.handler != null)
		{
			this.handler.Request.MarkCancelled();
		}

		if (exEvent != null)
		{
			exEvent.Dispose();
			exEvent = null;
		}
		base.OnFormClosed(e);
	}

	void SearchForm_KeyDown(object sender, KeyEventArgs e)
	{
		label1.Text = $"You Pressed: {e.KeyValue}";
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// RequestHandler.Execute finds "progressBar1" and "label1" by name, so renaming them breaks
	/// its progress updates.
	/// </summary>
	private void InitializeComponent()
	{
		this.webBrowser = new WebBrowser();
		this.progressBar1 = new ProgressBar();
		this.label1 = new Label();
		this.SuspendLayout();
		// 
		// webBrowser
		// 
		this.webBrowser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.webBrowser.Location = new Point(0, 0);
		this.webBrowser.MinimumSize = new Size(20, 20);
		this.webBrowser.Name = "webBrowser";
		this.webBrowser.Size = new Size(585, 701);
		this.webBrowser.TabIndex = 0;
		// 
		// progressBar1
		// 
		this.progressBar1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		this.progressBar1.Location = new Point(0, 703);
		this.progressBar1.Name = "progressBar1";
		this.progressBar1.Size = new Size(177, 20);
		this.progressBar1.TabIndex = 7;
		this.progressBar1.Value = 25;
		this.progressBar1.Visible = false;
		// 
		// label1
		// 
		this.label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.label1.BackColor = SystemColors.Control;
		this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
		this.label1.ForeColor = Color.Blue;
		this.label1.Location = new Point(183, 703);
		this.label1.Name = "label1";
		this.label1.Size = new Size(402, 21);
		this.label1.TabIndex = 6;
		// 
		// SearchForm
		// 
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(585, 721);
		this.Controls.Add(this.progressBar1);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.webBrowser);
		this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
		this.Name = "SearchForm";
		this.Text = "velvaRix Search";
		this.KeyDown += new KeyEventHandler(this.SearchForm_KeyDown);
		this.ResumeLayout(false);
	}

	#endregion
}
