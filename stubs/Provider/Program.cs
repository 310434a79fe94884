// Stand-in for the card provider, not the provider itself: answers the card lookup of src/App.config
// (GET {BaseAddress}{CardDetailsByKeysUri}?pid=…&productId=…) over plain HTTP from a cards file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Provider
{
    static class Program
    {
        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["BaseAddress"];
            string cardsFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cards.txt");
            new CardProvider(prefix, cardsFile).Start();
            Console.WriteLine("Card provider stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Answers the card lookup from the rows of a cards file: a balance gives 200 with the balance,
    /// a status gives that status with the row's error code, if any; keys in no row give 404.
    /// </summary>
    public class CardProvider
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<Tuple<string, string>, string[]> cards = new Dictionary<Tuple<string, string>, string[]>();
        readonly string path;

        public CardProvider(string prefix, string cardsFile)
        {
            listener.Prefixes.Add(prefix);
            path = new Uri(new Uri(prefix), ConfigurationManager.AppSettings["CardDetailsByKeysUri"]).AbsolutePath;
            foreach (string line in File.ReadAllLines(cardsFile))
            {
                string[] row = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (row.Length >= 3 && !row[0].StartsWith("#"))
                    cards[Tuple.Create(row[0], row[1])] = row;
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context.Request, context.Response);
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            int status = 404;
            string body = null;
            string[] row;
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath == path)
            {
                if (!cards.TryGetValue(Tuple.Create(request.QueryString["pid"], request.QueryString["productId"]), out row))
                    body = Errors("card.invalid.identifier");
                else if (row[2] != "status")
                {
                    status = 200;
                    body = "{\"balance\": " + row[2] + "}";
                }
                else
                {
                    status = int.Parse(row[3]);
                    if (row.Length > 4)
                        body = Errors(row[4]);
                }
            }
            response.StatusCode = status;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        static string Errors(string errorCode)
        {
            return "{\"errors\":[{\"errorCode\":\"" + errorCode + "\"}]}";
        }
    }
}
