/*
 * A single shared object that tracks which page is shown, which page was shown before it, and the
 * active modal control. It raises an event when the page changes and another when the modal-wait
 * state may have changed. ManagerService calls Startup and Close on it, and both are empty.
 */
using System;
using SignExpress.UI.Utility;

namespace SignExpress {
    public class ViewManager {

        #region declarations
        IModalControl _modal_control = null;
        enumPage _enumCurrentPage;
        /// <summary>
        /// Only written when CurrentPage actually changes, so it always holds the page that was
        /// shown just before the current one.
        /// </summary>
        enumPage _enumLastPage;
        public event EventHandler IsWaitingModalControlChanged;
        public event EventHandler CurrentPageChanged;
        #endregion

        #region Constructs
        private static ViewManager _instance = null;
        /// <summary>
        /// The instance is created on first access, with no locking.
        /// </summary>
        public static ViewManager Instance {
            get {
                if (_instance == null) {
                    _instance = new ViewManager();
                }
                return _instance;
            }
        }

        private ViewManager() {

        }
        #endregion

        #region Properties
        public IModalControl ModalControl {
            get {
                return this._modal_control;
            }
            set {
                // Assigning the same control again returns before anything else, so neither the
                // subscriptions nor the event are touched.
                if (this._modal_control == value) return;
                if (this._modal_control != null) {
                    // The old control is unhooked before it is replaced, so it can no longer raise
                    // IsWaitingModalControlChanged.
                    this._modal_control.CancelEnableChanged -= new EventHandler(_modal_control_CancelEnableChanged);
                }
                this._modal_control = value;
                if (this._modal_control != null) {
                    this._modal_control.CancelEnableChanged += new EventHandler(_modal_control_CancelEnableChanged);
                }
                // This is raised on every real change, including a change to null, because
                // IsWaitingModalControl depends on which control is held.
                if (this.IsWaitingModalControlChanged != null) {
                    this.IsWaitingModalControlChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// CancelEnableChanged is forwarded as IsWaitingModalControlChanged, since the waiting
        /// state is derived from CancelEnble.
        /// </summary>
        void _modal_control_CancelEnableChanged(object sender, EventArgs e) {
            if (this.IsWaitingModalControlChanged != null) {
                this.IsWaitingModalControlChanged(this, new EventArgs());
            }
        }

        public bool IsWaitingModalControl {
            get {
                // The state counts as waiting only while a control is held and its CancelEnble is
                // false. With no control, or with cancelling enabled, it is false.
                if (this._modal_control != null && !this._modal_control.CancelEnble) {
                    return true;
                }
                return false;
            }
        }

        public enumPage CurrentPage {
            get {
                return this._enumCurrentPage;
            }
            set {
                // For example, going from page A to page B sets LastPage to A and raises
                // CurrentPageChanged. Setting B again changes nothing and raises nothing.
                if (this._enumCurrentPage != value) {
                    this._enumLastPage = this._enumCurrentPage;
                    this._enumCurrentPage = value;
                    if (this.CurrentPageChanged != null) {
                        this.CurrentPageChanged(this, new EventArgs());
                    }
                }
            }
        }

        public enumPage LastPage {
            get {
                return this._enumLastPage;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Startup and Close have empty bodies; they exist so ManagerService can call them in its
        /// startup and shutdown sequences.
        /// </summary>
        public void Startup() {

        }

        public void Close() {

        }
        #endregion
    }
}
