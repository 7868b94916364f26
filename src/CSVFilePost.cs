/*
 * Uploads a local CSV file to a fixed HTTP endpoint as a multipart form post. Start must run
 * first: it creates the shared static HttpClient and records the machine's IPv4 address in a
 * static field. FilePost is a static method that can be called from anywhere, and it reads both of
 * these. The form carries a text field built from that address plus the file itself, and the
 * response body is written to the Unity log.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text;
using System.Net.Sockets;

using UnityEngine;


public class CSVFilePost : MonoBehaviour
{
    private static string dataSavePath = @".\YOUR_RECORD\";
    private const string user = "YOUR_USER";
    private const string password = "YOUR_PASSWORD";
    private const string ftpPath = "https://upload.example/records/CSVTest/MultiDataRecieve2.php";

    /// <summary>
    /// Shared by all instances and created only while still null, so a later instance's Start
    /// reuses the same client.
    /// </summary>
    private static HttpClient httpClient;
    private static string _ipAddress;

    private void Start()
    {
        if (httpClient == null)
        {
            httpClient = new HttpClient();
        }
        GetIPAdress_PlanDNS();
        
    }

    public static async void FilePost(string targetFilePath, string fileName)
    {
        string ftpFilePath = Path.Combine(ftpPath);

        Debug.Log(ftpFilePath);
        Debug.Log(targetFilePath);

        //Http　Post する際のメッセージのデータ型を決定しとく
        Debug.Log("Http Post Set");
        var Data_Mes = new MultipartFormDataContent();

        //Fileの名前の指定
        StringContent messageFileName = new StringContent("Datas_" + _ipAddress);
        // The server receives this part as the form field fileName; when no IPv4 address was
        // found, _ipAddress is null and the value is just "Datas_".
        messageFileName.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "fileName" };
        Data_Mes.Add(messageFileName);

        // The request is sent and awaited inside this using block, so the file stays open until
        // the response is read; StreamContent reads from it while sending.
        using (FileStream fs = new FileStream(targetFilePath, FileMode.Open, FileAccess.Read))
        {
            var file = new StreamContent(fs);
            file.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "upfile", FileName = fileName };
            file.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
            Data_Mes.Add(file);
            //Fileの読み込み開始
            Debug.Log("ファイル書き込み開始");
            using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, ftpFilePath))
            {
                req.Content = Data_Mes;

                using (Stream stream = await (await httpClient.SendAsync(req)).Content.ReadAsStreamAsync())
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                    Debug.Log(sr.ReadToEnd());
                }
            }
        }
    }

    private void GetIPAdress_PlanDNS()
    {
        // Each IPv4 address overwrites the previous one, so the last one in the host's list is
        // kept; IPv6 entries are skipped.
        foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                Console.WriteLine("IP Address = " + ip.ToString());
                _ipAddress = ip.ToString();
            }
        }
    }
}
