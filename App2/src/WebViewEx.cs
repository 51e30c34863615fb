/*
 * Extends WebView with settings for loading, URL handling and error callbacks, and with a bridge
 * that sends JSON messages from page script to named C# callbacks. A message is {"name":...,
 * "args":...}, and the name picks a callback registered earlier: actions return nothing and
 * functions return a string. Registering needs UseJavaScriptCallbacks, and Cleanup empties both
 * registries so that later messages find nothing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Text.Json.Serialization;
using _WELVOTRO.MobileCommon;

namespace App2
{    
    public class ExtendedWebView : WebView
    {
        /// <summary>
        /// Starts with an empty handler, so LeavePage can raise the event when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler LeavePageEvent = (a, b) => { };

        public ExtendedWebView()
        {
        }

        public ExtendedWebView(bool useJavaScriptCallbacks)
        {
            this.UseJavaScriptCallbacks = useJavaScriptCallbacks;
        }

        public string Url { get; set; }
        public string PostData { get; set; }

        public List<UrlAction> UrlActionList { get; set; }

        public Func<string, string, string, bool> AllowedUrlMatcher { get; set; }
        public bool UseJavaScriptCallbacks { get; set; }
        public bool SupportMultipleWindows { get; set; }

        public bool DynamicSize { get; set; } = true;

        /// <summary>
        /// Defaults to "www" and "http"; a list set by the caller replaces both.
        /// </summary>
        public List<string> ExternalLaunchUrlPrefixList { get; set; } = new List<string>() { "www", "http" };


        Dictionary<string, Action<string>> javaScriptActionCallbackDict = new Dictionary<string, Action<string>>();
        Dictionary<string, Func<string, string>> javaScriptFunctionCallbackDict = new Dictionary<string, Func<string, string>>();
        /// <summary>
        /// Throws unless UseJavaScriptCallbacks is true, and Dictionary.Add throws on a name
        /// already registered, so each name can be registered once until Cleanup.
        /// </summary>
        public void RegisterJavaScriptActionCallback(string name, Action<string> callback)
        {
            if(this.UseJavaScriptCallbacks == false)
            {
                throw new Exception("Actions require UseJavaScriptCallbacks=true in constructor");
            }
            this.javaScriptActionCallbackDict.Add(name, callback);
        }

        /// <summary>
        /// Follows the same rules as action callbacks but uses a separate registry, so an action
        /// and a function may share a name.
        /// </summary>
        public void RegisterJavascriptFunctionCallback(string name, Func<string, string> callback)
        {
            if (this.UseJavaScriptCallbacks == false)
            {
                throw new Exception("Actions require UseJavaScriptCallbacks=true in constructor");
            }
            this.javaScriptFunctionCallbackDict.Add(name, callback);
        }

        /// <summary>
        /// Errors never reach the script: bad JSON, a null message or a throwing callback is only
        /// written to the console. An unknown name logs NOT FOUND and calls nothing. Missing args
        /// reach the callback as the text "null".
        /// </summary>
        public void InvokeJavaScriptAction(string dataFromJS)
        {
            try
            {
                var action = Newtonsoft.Json.JsonConvert.DeserializeObject<JavascriptAction>(dataFromJS);

                Action<string> callback = null;
                if (this.javaScriptActionCallbackDict.TryGetValue(action.Name, out callback) == true)
                {
                    callback( action.Args ?? "null");
                }
                else
                {
                    Console.WriteLine("InvokeJavaScriptAction Name " + action.Name + " NOT FOUND");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("InvokeJavaScriptAction FAILED " + dataFromJS + Environment.NewLine + ex.ToString());
            }
        }

        /// <summary>
        /// Dispatches like InvokeJavaScriptAction but returns the callback's string; an unknown
        /// name or any failure returns an empty string.
        /// </summary>
        public string InvokeJavascriptFunction(string dataFromJS)
        {
            try
            {
                var action = Newtonsoft.Json.JsonConvert.DeserializeObject<JavascriptAction>(dataFromJS);

                Func<string, string> callback = null;
                if (this.javaScriptFunctionCallbackDict.TryGetValue(action.Name, out callback) == true)
                {
                    return callback(action.Args ?? "null");
                }
                else
                {
                    Console.WriteLine("InvokeJavascriptFunction Name " + action.Name + " NOT FOUND");
                    return "";
                }                
            }
            catch (Exception ex)
            {
                Console.WriteLine("InvokeJavascriptFunction FAILED " + dataFromJS + Environment.NewLine + ex.ToString());
                return "";
            }
        }

        public void LeavePage()
        {
            LeavePageEvent(this, new EventArgs());
        }

        public void Cleanup()
        {
            this.javaScriptActionCallbackDict.Clear();
            this.javaScriptFunctionCallbackDict.Clear();
        }

        public Action<WebViewHttpError> OnHttpError { get; set; }
        public Action<WebViewLoadError> OnLoadError { get; set; }

        class JavascriptAction
        {
            /// <summary>
            /// Newtonsoft, which reads this type, ignores these System.Text.Json attributes. "name"
            /// and "args" still bind through its case-insensitive property matching.
            /// </summary>
            [JsonPropertyName("name")]
            public string Name { get; set; }

            [JsonPropertyName("args")]
            public string Args { get; set; }
        }

        /// <summary>
        /// Payload type of OnHttpError, holding the URL and the HTTP status code.
        /// </summary>
        public class WebViewHttpError
        {
            public string Url { get; set; }
            public int Status { get; set; }
        }

        public class WebViewLoadError
        {
            public string Url { get; set; }
        }
    }

    /// <summary>
    /// Pairs a URL with the Action to run for it, as held in UrlActionList.
    /// </summary>
    public class UrlAction
    {
        public string Url { get; set; }
        public Action Action { get; set; }
    }
}
