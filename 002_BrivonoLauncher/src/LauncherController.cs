/*
 * Runs the launcher's lifecycle in a Unity scene: Start creates the model, waits for a bridge,
 * subscribes to the bridge's activation and navigation events, then initializes the view.
 * Activation shows the view under a watchdog, and Update disposes and exits if showing takes
 * longer than TIME_OUT seconds. Exit hides the view, hands control back through the bridge and
 * disposes.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
    public class LauncherController : MonoBehaviour, System.IDisposable
    {
        /// <summary>
        /// Seconds that View.SetActive(true) may take before Update aborts the launcher.
        /// </summary>
        private const float TIME_OUT = 7f;

        private LauncherModel Model { get; set; }
        private LauncherView View { get; set; }
        private LauncherController Controller { get; set; }
        private ILauncherBridge Bridge { get; set; }

        /// <summary>
        /// Deadline in Time.time seconds; null while no activation is pending, which turns the
        /// timeout check off.
        /// </summary>
        private float? _timeOutWait;
        private bool _isDisposing = false;

        private void Update()
        {
            if (_isDisposing) return;
            if (_timeOutWait.HasValue == false) return;

            if (Time.time > _timeOutWait)
            {
                Utils.Log($"TIMEOUT REACHED... Aborting Brivono Launcher");
                Dispose();
                Exit();
            }
        }

        private void Start()
        {
            Controller = this;
            View = GetComponentInChildren<LauncherView>();

            Initialize();
        }

        private async Task Initialize()
        {
            try
            {
                Model = new LauncherModel(Controller, gameObject);
                Bridge = await Model.GetBridge();
                // When the bridge reports the launcher as disabled, no events are subscribed and
                // the view is never initialized.
                if (Bridge.IsLauncherEnabled == false) return;
                OnBridgeFound(Bridge);
                View.Initialize(this, Model);
            }
            catch (System.Exception e)
            {
                Utils.Log($"{e}");
            }
        }
        
        private void OnBridgeFound(ILauncherBridge bridge)
        {
            Bridge = bridge;
            Bridge.ActivateNews += () => { Activate(); };
            Bridge.Navigate += Navigate;
        }
        
        public async Task Activate()
        {
            _timeOutWait = Time.time + TIME_OUT;
            
            try
            {
                await View.SetActive(true);
            }
            
            catch (System.Exception e)
            {
                Utils.Log($"{e}");
                Exit();
            }
            
            // Cleared after both success and failure, so the watchdog can fire only while the
            // await is still pending.
            _timeOutWait = null;
        }
        
        public async Task Exit()
        {
            if (Bridge == null) 
                Destroy(gameObject);
            
            try
            {
                await View.SetActive(false); 
                Bridge.ReturnToGame();
            }
            
            catch (System.Exception e)
            {
                Utils.Log($"{e}");
                Bridge.ReturnToGame();
            }
            
            Dispose();
        }

        public void Navigate(InputNavigation inputNavigation)
        {
            View.Navigate(inputNavigation);
        }
        
        private void OnDestroy()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Makes repeated calls from Exit, the timeout and OnDestroy no-ops; the flag also
            // stops Update's timeout check.
            if (_isDisposing) return;
            
            _isDisposing = true;
            
            View?.Dispose();
            Model?.Dispose();
        }
    }
}
