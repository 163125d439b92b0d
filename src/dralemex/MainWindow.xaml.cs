/*
 * A window that posts a fixed page address as JSON to a crawl service, turns the returned book
 * list into a four-column DataTable shown in a DataGrid, and can write that table out as CSV. The
 * fetch handler rebuilds the shared _dataTable in place, and the save handler reads it. Until a
 * successful fetch the table has no rows, so saving is refused. CrawlResponse and BookData exist
 * only so System.Text.Json can map the service's reply onto typed objects.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using System.Text.Json;
using System.Collections.Generic;

namespace DataDisplayApp
{
    // MainWindow class represents the main window of the data display application
    public partial class MainWindow : Window
    {
        // Private fields for storing data table and HTTP client instance
        private DataTable _dataTable;
        private HttpClient _httpClient;

        // 目標URL和API端點
        private const string TargetUrl = "https://www.lorvovel.com.tw/book/nnnn";
        /// <summary>
        /// Read once, when the type is initialized. If the CRAWL_API_URL environment variable is
        /// unset, a fixed fallback endpoint is used, and later changes to the variable take effect
        /// only after a restart.
        /// </summary>
        private static readonly string ApiUrl = Environment.GetEnvironmentVariable("CRAWL_API_URL") ?? "http://10.10.20.188:8001/api/crawl";

        // MainWindow constructor initializes components and sets up data source
        public MainWindow()
        {
            InitializeComponent();
            _httpClient = new HttpClient();
            _dataTable = new DataTable();
            // The table starts with no columns, so the grid is empty until the first successful
            // fetch adds the schema.
            dataGrid.ItemsSource = _dataTable.DefaultView;
        }

        // Event handler for fetching data from API
        private async void btnFetchData_Click(object sender, RoutedEventArgs e)
        {
            // The handler is async void, so any exception escaping it would reach the dispatcher.
            // This outer catch turns network failures and other errors into a message box instead.
            try
            {
                // 創建JSON請求主體
                var requestData = new { url = TargetUrl };
                // The anonymous object serializes with its property name as written, giving a body
                // of the form {"url": "..."}.
                var jsonRequest = JsonSerializer.Serialize(requestData);
                var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

                // 顯示載入中的指示器
                btnFetchData.IsEnabled = false;
                // The button stays disabled while the request is in flight, so repeated clicks
                // cannot start overlapping fetches. The finally block re-enables it on every path.
                btnFetchData.Content = "資料載入中...";
                
                // 發送POST請求到API
                var response = await _httpClient.PostAsync(ApiUrl, content);

                // 檢查響應狀態代碼是否為200 (OK)
                if (response.IsSuccessStatusCode)
                {
                    // 讀取響應內容
                    var jsonContent = await response.Content.ReadAsStringAsync();
                    
                    // Deserialization matches property names case-sensitively by default, which is
                    // why the model properties use the JSON's lowercase keys. A body of literal
                    // null yields a null crawlResponse, which falls into the error branch below.
                    try
                    {
                        // 使用自定義模型反序列化JSON
                        var crawlResponse = JsonSerializer.Deserialize<CrawlResponse>(jsonContent);
                        
                        // 檢查是否成功並且有數據
                        if (crawlResponse?.status == "success" && crawlResponse.data != null)
                        {
                            // 清空現有數據表
                            _dataTable.Clear();
                            // Clearing and re-adding the columns guarantees the exact order title,
                            // link, author, price on every fetch. The positional Rows.Add below
                            // depends on that order.
                            _dataTable.Columns.Clear();
                            
                            // 添加必需的列
                            _dataTable.Columns.Add("title", typeof(string));
                            _dataTable.Columns.Add("link", typeof(string));
                            _dataTable.Columns.Add("author", typeof(string));
                            _dataTable.Columns.Add("price", typeof(string));

                            // 添加數據到表格
                            foreach (var book in crawlResponse.data)
                            {
                                _dataTable.Rows.Add(
                                    book.title,
                                    book.link,
                                    book.author,
                                    book.price
                                );
                            }

                            // 重新綁定表格，讓DataGrid依新的列產生欄位
                            dataGrid.ItemsSource = null;
                            // Resetting ItemsSource to null first makes the DataGrid regenerate
                            // its auto columns from the rebuilt schema.
                            dataGrid.ItemsSource = _dataTable.DefaultView;
                        
                            // 顯示成功信息
                            MessageBox.Show(
                                crawlResponse.message, 
                                "成功", 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Information
                            );
                        }
                        else
                        {
                            // Reached when status is anything other than exactly "success" or data
                            // is missing. The service's own message is shown if present, otherwise
                            // a default text.
                            MessageBox.Show(
                                crawlResponse?.message ?? "API 返回錯誤。", 
                                "錯誤", 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Error
                            );
                        }
                    }
                    catch (JsonException ex)
                    {
                        MessageBox.Show(
                            $"解析 JSON 回應時發生錯誤: {ex.Message}", 
                            "錯誤", 
                            MessageBoxButton.OK, 
                            MessageBoxImage.Error
                        );
                    }
                }
                else
                {
                    // A non-2xx reply leaves the table untouched and shows the status code name,
                    // e.g. NotFound.
                    MessageBox.Show(
                        $"無法獲取數據。錯誤碼: {response.StatusCode}", 
                        "錯誤", 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Error
                    );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"發生錯誤: {ex.Message}", 
                    "錯誤", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Error
                );
            }
            finally
            {
                // 恢復按鈕狀態
                btnFetchData.IsEnabled = true;
                btnFetchData.Content = "收取資訊";
            }
        }

        // Event handler for saving data to a report file
        private void btnSaveReport_Click(object sender, RoutedEventArgs e)
        {
            // Check if there is data to export
            if (_dataTable.Rows.Count == 0)
            {
                // A table that has columns but zero rows, as after an empty data list, is also
                // refused.
                MessageBox.Show("沒有數據可供導出!", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Create and configure save file dialog for user selection
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV檔案 (*.csv)|*.csv|Excel檔案 (*.xlsx)|*.xlsx|所有檔案 (*.*)|*.*",
                DefaultExt = "csv",
                Title = "儲存報表"
            };

            // If user selects a file, export data to it
            if (saveFileDialog.ShowDialog() == true)
            {
                string filePath = saveFileDialog.FileName;
                // Lowercasing lets ".CSV" match. A file name without an extension gives an empty
                // string and falls to the final branch.
                string fileExtension = System.IO.Path.GetExtension(filePath).ToLower();

                try
                {
                    // Every extension except .xlsx, including none or an unrelated one, gets CSV
                    // content. Choosing .xlsx writes no file at all.
                    if (fileExtension == ".csv")
                    {
                        ExportToCsv(_dataTable, filePath);
                        MessageBox.Show("報表已成功儲存為CSV檔案!", "成功", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else if (fileExtension == ".xlsx")
                    {
                        MessageBox.Show("Excel導出功能需要實現，請暫時使用CSV格式。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // 默認為CSV格式
                        ExportToCsv(_dataTable, filePath);
                        MessageBox.Show("報表已成功儲存!", "成功", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    // Catches I/O failures from ExportToCsv, such as a locked or read-only target
                    // file.
                    MessageBox.Show($"儲存報表時發生錯誤: {ex.Message}", "錯誤", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // 將數據表格導出為CSV格式
        private void ExportToCsv(DataTable dataTable, string filePath)
        {
            // The whole file is built in memory and then written in one call, replacing any
            // existing file at that path.
            StringBuilder sb = new StringBuilder();

            // 添加列標題
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                sb.Append(dataTable.Columns[i].ColumnName);
                // A separator goes only between fields, so no line ends with a comma.
                if (i < dataTable.Columns.Count - 1)
                    sb.Append(",");
            }
            sb.AppendLine();

            // 添加數據行
            foreach (DataRow row in dataTable.Rows)
            {
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    // Fields containing a comma or quote are wrapped in quotes with inner quotes
                    // doubled. For example, He said "hi", ok becomes "He said ""hi"", ok".
                    string value = row[i].ToString();
                    // 處理包含逗號或引號的值，用引號包圍
                    if (value.Contains(",") || value.Contains("\""))
                        value = "\"" + value.Replace("\"", "\"\"") + "\"";
                    
                    sb.Append(value);
                    if (i < dataTable.Columns.Count - 1)
                        sb.Append(",");
                }
                // AppendLine uses Environment.NewLine. The file is later written with
                // Encoding.UTF8, which puts a byte order mark at the start.
                sb.AppendLine();
            }

            // 寫入文件
            System.IO.File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
        }

        // Event handler for closing the application
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // 詢問用戶是否確定要關閉應用程式
            var result = MessageBox.Show(
                "確定要關閉應用程式嗎?", 
                "確認", 
                MessageBoxButton.YesNo, 
                MessageBoxImage.Question
            );

            // Closing or dismissing the prompt returns No, so only an explicit Yes closes the
            // window.
            if (result == MessageBoxResult.Yes)
            {
                Close();
            }
        }
    }

    // API響應模型類
    public class CrawlResponse
    {
        /// <summary>
        /// Compared against the exact string "success", so a different casing counts as failure.
        /// </summary>
        public string status { get; set; }
        public string message { get; set; }
        public string user_agent_used { get; set; }
        /// <summary>
        /// Null sends the handler to the error branch. An empty list counts as success and leaves a
        /// table with columns but no rows.
        /// </summary>
        public List<BookData> data { get; set; }
    }

    // 書籍資料模型類
    public class BookData
    {
        /// <summary>
        /// All fields are strings, so each must arrive as a JSON string or null. A numeric price,
        /// for instance, raises a JsonException, which the fetch handler reports as a parse error.
        /// </summary>
        public string title { get; set; }
        public string link { get; set; }
        public string author { get; set; }
        public string price { get; set; }
    }
}
