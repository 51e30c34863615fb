/*
 * Exposes invokeAction and invokeFunction to the web page's JavaScript, forwarding the page's
 * string to the extended web view element of the renderer; invokeFunction returns the element's
 * answer as UTF-8 Base64 text. The renderer is held through a weak reference, so the bridge does
 * not keep it alive.
 */
using System;
using Android.Webkit;
using Java.Interop;
using Xamarin.Forms;

namespace App2.Droid
{
	public class JSBridge : Java.Lang.Object
	{
		readonly WeakReference<ExtendedWebViewRenderer> hybridWebViewRenderer;

		public JSBridge(ExtendedWebViewRenderer extendedWebViewRenderer)
		{
			hybridWebViewRenderer = new WeakReference<ExtendedWebViewRenderer>(extendedWebViewRenderer);
		}

		[JavascriptInterface]
		[Export("invokeAction")]
		public void InvokeAction(string dataFromJS)
		{
			ExtendedWebViewRenderer hybridRenderer;

			if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
			{
				((ExtendedWebView)hybridRenderer.Element).InvokeJavaScriptAction(dataFromJS);
			}
		}
		string Base64Encode(string plainText)
		{
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
			return System.Convert.ToBase64String(plainTextBytes);
		}
		[JavascriptInterface]
		[Export("invokeFunction")]
		public string InvokeFunction(string dataFromJS)
		{
			ExtendedWebViewRenderer hybridRenderer;
			// Stays empty when the renderer has been collected or its element is not an extended
			// web view.
			string resultString = "";

			if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
			{
				if (!(hybridRenderer.Element is ExtendedWebView xwvn))
				{
					return resultString;
				}

				resultString = Base64Encode(xwvn.InvokeJavascriptFunction(dataFromJS));
			}
			return resultString;
		}
	}
}
