/*
 * Downloads a value from a URL through the shared WebHelper and caches it. The type argument picks
 * the loader: visuals, audio clips, plain text, or text deserialized into any other class.
 * Failures are logged and leave Value null, so callers get null rather than an exception.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
    internal sealed class RemoteValue<T> where T : class
    {
        public RemoteValue(string url)
        {
            if (string.IsNullOrEmpty(url))
                Utils.Log($"Empty URL");

            Url = url;
        }
        
        private string Url { get; }
        
        public T Value { get; private set; }

        /// <summary>
        /// Lets a RemoteValue be used wherever T is expected; yields null until a download
        /// succeeds.
        /// </summary>
        public static implicit operator T(RemoteValue<T> instance) => instance.Value;

        public async Task<T> Download()
        {
            // A cached non-null value is returned without a new request.
            if (Value != null) return Value;
            if (string.IsNullOrEmpty(Url)) return default;

            Value = null;
            
            try
            {
                Type t = typeof(T);
                if (t == typeof(Visual))
                {
                    Value = await webHelper.GetVisual(Url) as T;
                }
                
                else if (t == typeof(AudioClip))
                {
                    Value = await webHelper.GetAudio(Url) as T;
                }
                
                else if (t == typeof(string))
                {
                    Value = await webHelper.GetText(Url) as T;
                }
                
                else
                {
                    var text = await webHelper.GetText(Url);
                    Value = Utils.Deserialize<T>(text);
                }
            }
            
            catch (Exception e)
            {
                Utils.Log($"Failed to get value for {Url} ({e})");
            }

            return Value;
        }

        /// <summary>
        /// Read when the RemoteValue is constructed, so WebHelper.Instance must already be set by
        /// then.
        /// </summary>
        private readonly WebHelper webHelper = WebHelper.Instance;

        public void CleanUp()
        {
            if (string.IsNullOrEmpty(Url)) return;
            // Removes the visual cached by WebHelper and clears Value, so the next Download
            // fetches again.
            webHelper.RemoveVisual(Url);
            Value = default;
        }
    }
}
