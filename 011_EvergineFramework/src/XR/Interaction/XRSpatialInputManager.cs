using Evergine.Mathematics;

namespace Evergine.Framework.XR.Interaction
{
    /// <summary>
    /// Manages events related to user input from HoloLens inputs.
    /// </summary>
    /// <seealso cref="Evergine.Framework.DisposableObject" />
    public abstract class XRSpatialInputManager : DisposableObject
    {
        /// <summary>
        /// Every gesture Fire method except the recognition ones reads platform.HeadGaze when it is
        /// called. The ray delivered is therefore the gaze at dispatch. Recognition started and
        /// ended carry no ray.
        /// </summary>
        private readonly Services.XRPlatform platform;

        /// <summary>
        /// The source events (detected, lost, pressed, released, updated) pass this field as it
        /// stands when fired. A subclass must store the new state here before calling the matching
        /// Fire method. Readers see it through SpatialState.
        /// </summary>
        protected SpatialState currentSpatialState = default;

        /// <summary>
        /// The generic controller states.
        /// </summary>
        private readonly XRControllerGenericState[] genericControllersArray = new XRControllerGenericState[2];

        /// <summary>
        /// Gets the spatial state.
        /// </summary>
        /// <value>
        /// The spatial state.
        /// </value>
        public SpatialState SpatialState => this.currentSpatialState;

        /// <summary>
        /// Gets the xr controller generic state.
        /// </summary>
        public XRControllerGenericState[] GenericControllersArray => this.genericControllersArray;

        /// <summary>
        /// Gets or sets the currently enabled gestures.
        /// </summary>
        public abstract SpatialGestures EnabledGestures { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XRSpatialInputManager" /> class.
        /// </summary>
        /// <param name="platform">The XR Platform configuration.</param>
        public XRSpatialInputManager(Services.XRPlatform platform)
        {
            // Not null-checked. With the null-conditional Invoke, HeadGaze is read only when the
            // event has subscribers, so a null platform fails only once a gesture event with
            // listeners fires.
            this.platform = platform;
        }

        /// <summary>
        /// Occurs when an input source event happens.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="state">The spatial state.</param>
        public delegate void InputSourceDelegate(XRSpatialInputManager sender, SpatialState state);

        /// <summary>
        /// Occurs when a hold gesture is canceled.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void HoldCanceledEventDelegate(XRSpatialInputManager sender, SpatialSource source, Ray headRay);

        /// <summary>
        /// Occurs when a hold gesture completes.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void HoldCompletedEventDelegate(XRSpatialInputManager sender, SpatialSource source, Ray headRay);

        /// <summary>
        /// Occurs when a hold gesture starts.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void HoldStartedEventDelegate(XRSpatialInputManager sender, SpatialSource source, Ray headRay);

        /// <summary>
        /// Occurs when a manipulation gesture is canceled.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void ManipulationCanceledEventDelegate(XRSpatialInputManager sender, SpatialSource source, Ray headRay);

        /// <summary>
        /// Occurs when a manipulation gesture completes.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void ManipulationCompletedEventDelegate(XRSpatialInputManager sender, SpatialSource source, Vector3 cumulativeDelta, Ray headRay);

        /// <summary>
        /// Occurs when a manipulation gesture starts.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void ManipulationStartedEventDelegate(XRSpatialInputManager sender, SpatialSource source, Ray headRay);

        /// <summary>
        /// Occurs when a manipulation gesture is updated.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void ManipulationUpdatedEventDelegate(XRSpatialInputManager sender, SpatialSource source, Vector3 cumulativeDelta, Ray headRay);

        /// <summary>
        /// Occurs when a navigation gesture is canceled.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void NavigationCanceledEventDelegate(XRSpatialInputManager sender, SpatialSource source, Ray headRay);

        /// <summary>
        /// Occurs when a navigation gesture completes.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void NavigationCompletedEventDelegate(XRSpatialInputManager sender, SpatialSource source, Vector3 normalizedOffset, Ray headRay);

        /// <summary>
        /// Occurs when a navigation gesture starts.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void NavigationStartedEventDelegate(XRSpatialInputManager sender, SpatialSource source, bool isNavigatingX, bool isNavigatingY, bool isNavigatingZ, Ray headRay);

        /// <summary>
        /// Occurs when a navigation gesture is updated.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void NavigationUpdatedEventDelegate(XRSpatialInputManager sender, SpatialSource source, Vector3 normalizedOffset, Ray headRay);

        /// <summary>
        /// Occurs when a recognition cancels in response to noise _or_ actual gesture data.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void RecognitionEndedEventDelegate(XRSpatialInputManager sender, SpatialSource source);

        /// <summary>
        /// Occurs when a gesture is recognized due to an input source.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void RecognitionStartedEventDelegate(XRSpatialInputManager sender, SpatialSource source);

        /// <summary>
        /// Occurs when a tap gesture completes that could be considered part of a double-, triple-, or arbitrary multi-tap.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="gesture">Gesture event arguments.</param>
        public delegate void TappedEventDelegate(XRSpatialInputManager sender, SpatialSource source, int tapCount, Ray headRay);

        /// <summary>
        /// Indicates there is a Gesture Error.
        /// </summary>
        /// <param name="error">The error string.</param>
        /// <param name="hresult">The raw error code.</param>
        public delegate void GestureErrorDelegate(string error, int hresult);

        /// <summary>
        /// Occurs when [hold gesture is canceled].
        /// </summary>
        public event HoldCanceledEventDelegate HoldCanceledEvent;

        /// <summary>
        /// Occurs when [hold gesture is completed].
        /// </summary>
        public event HoldCompletedEventDelegate HoldCompletedEvent;

        /// <summary>
        /// Occurs when [hold gesture is started].
        /// </summary>
        public event HoldStartedEventDelegate HoldStartedEvent;

        /// <summary>
        /// Occurs when [input source is detected].
        /// </summary>
        public event InputSourceDelegate SourceDetected;

        /// <summary>
        /// Occurs when [input source is lost].
        /// </summary>
        public event InputSourceDelegate SourceLost;

        /// <summary>
        /// Occurs when [input source is pressed].
        /// </summary>
        public event InputSourceDelegate SourcePressed;

        /// <summary>
        /// Occurs when [input source is released].
        /// </summary>
        public event InputSourceDelegate SourceReleased;

        /// <summary>
        /// Occurs when [input source state is updated].
        /// </summary>
        public event InputSourceDelegate SourceUpdated;

        /// <summary>
        /// Occurs when [manipulation gesture is canceled].
        /// </summary>
        public event ManipulationCanceledEventDelegate ManipulationCanceledEvent;

        /// <summary>
        /// Occurs when [manipulation gesture is completed].
        /// </summary>
        public event ManipulationCompletedEventDelegate ManipulationCompletedEvent;

        /// <summary>
        /// Occurs when [manipulation gesture is started].
        /// </summary>
        public event ManipulationStartedEventDelegate ManipulationStartedEvent;

        /// <summary>
        /// Occurs when [manipulation gesture is updated].
        /// </summary>
        public event ManipulationUpdatedEventDelegate ManipulationUpdatedEvent;

        /// <summary>
        /// Occurs when [navigation gesture is canceled].
        /// </summary>
        public event NavigationCanceledEventDelegate NavigationCanceledEvent;

        /// <summary>
        /// Occurs when [navigation gesture is completed].
        /// </summary>
        public event NavigationCompletedEventDelegate NavigationCompletedEvent;

        /// <summary>
        /// Occurs when [navigation gesture is started].
        /// </summary>
        public event NavigationStartedEventDelegate NavigationStartedEvent;

        /// <summary>
        /// Occurs when [navigation gesture is updated].
        /// </summary>
        public event NavigationUpdatedEventDelegate NavigationUpdatedEvent;

        /// <summary>
        /// Occurs when [recognition ended event] happens.
        /// </summary>
        public event RecognitionEndedEventDelegate RecognitionEndedEvent;

        /// <summary>
        /// Occurs when [recognition started event] happens.
        /// </summary>
        public event RecognitionStartedEventDelegate RecognitionStartedEvent;

        /// <summary>
        /// Occurs when [tapped event] happens.
        /// </summary>
        public event TappedEventDelegate TappedEvent;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Fires the hold gesture is canceled event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireHoldCanceledEvent(SpatialSource spatialSource) => this.HoldCanceledEvent?.Invoke(this, spatialSource, this.platform.HeadGaze);

        /// <summary>
        /// Fires the hold gesture is completed event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireHoldCompletedEvent(SpatialSource spatialSource) => this.HoldCompletedEvent?.Invoke(this, spatialSource, this.platform.HeadGaze);

        /// <summary>
        /// Fires the hold gesture is started event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireHoldStartedEvent(SpatialSource spatialSource) => this.HoldStartedEvent?.Invoke(this, spatialSource, this.platform.HeadGaze);

        /// <summary>
        /// Fires the manipulation gesture is canceled event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireManipulationCanceledEvent(SpatialSource spatialSource) => this.ManipulationCanceledEvent?.Invoke(this, spatialSource, this.platform.HeadGaze);

        /// <summary>
        /// Fires the manipulation gesture is completed event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireManipulationCompletedEvent(SpatialSource spatialSource, Vector3 cumulativeDelta) => this.ManipulationCompletedEvent?.Invoke(this, spatialSource, cumulativeDelta, this.platform.HeadGaze);

        /// <summary>
        /// Fires the manipulation gesture is started event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireManipulationStartedEvent(SpatialSource spatialSource) => this.ManipulationStartedEvent?.Invoke(this, spatialSource, this.platform.HeadGaze);

        /// <summary>
        /// Fires the manipulation gesture is updated event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireManipulationUpdatedEvent(SpatialSource spatialSource, Vector3 cumulativeDelta) => this.ManipulationUpdatedEvent?.Invoke(this, spatialSource, cumulativeDelta, this.platform.HeadGaze);

        /// <summary>
        /// Fires the navigation gesture is canceled event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireNavigationCanceledEvent(SpatialSource spatialSource) => this.NavigationCanceledEvent?.Invoke(this, spatialSource, this.platform.HeadGaze);

        /// <summary>
        /// Fires the navigation gesture is completed event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireNavigationCompletedEvent(SpatialSource spatialSource, Vector3 normalizedOffset) => this.NavigationCompletedEvent?.Invoke(this, spatialSource, normalizedOffset, this.platform.HeadGaze);

        /// <summary>
        /// Fires the navigation gesture is started event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireNavigationStartedEvent(SpatialSource source, bool isNavigatingX, bool isNavigatingY, bool isNavigatingZ) => this.NavigationStartedEvent?.Invoke(this, source, isNavigatingX, isNavigatingY, isNavigatingZ, this.platform.HeadGaze);

        /// <summary>
        /// Fires the navigation gesture is updated event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireNavigationUpdatedEvent(SpatialSource spatialSource, Vector3 normalizedOffset) => this.NavigationUpdatedEvent?.Invoke(this, spatialSource, normalizedOffset, this.platform.HeadGaze);

        /// <summary>
        /// Fires the recognition ended event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireRecognitionEndedEvent(SpatialSource source) => this.RecognitionEndedEvent?.Invoke(this, source);

        /// <summary>
        /// Fires the recognition started event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        protected void FireRecognitionStartedEvent(SpatialSource source) => this.RecognitionStartedEvent?.Invoke(this, source);

        /// <summary>
        /// Fires the tapped event.
        /// </summary>
        /// <param name="spatialSource">Spatial source. </param>
        /// <param name="tapCount">Amount of taps</param>
        protected void FireTappedEvent(SpatialSource source, int tapCount) => this.TappedEvent?.Invoke(this, source, tapCount, this.platform.HeadGaze);

        /// <summary>
        /// Fires the source detected event.
        /// </summary>
        protected void FireSourceDetectedEvent() => this.SourceDetected?.Invoke(this, this.currentSpatialState);

        /// <summary>
        /// Fires the source lost event.
        /// </summary>
        protected void FireSourceLostEvent() => this.SourceLost?.Invoke(this, this.currentSpatialState);

        /// <summary>
        /// Fires the source pressed event.
        /// </summary>
        protected void FireSourcePressedEvent() => this.SourcePressed?.Invoke(this, this.currentSpatialState);

        /// <summary>
        /// Fires the source released event.
        /// </summary>
        protected void FireSourceReleasedEvent() => this.SourceReleased?.Invoke(this, this.currentSpatialState);

        /// <summary>
        /// Fires the source updated event.
        /// </summary>
        protected void FireSourceUpdatedEvent() => this.SourceUpdated?.Invoke(this, this.currentSpatialState);
    }
}
