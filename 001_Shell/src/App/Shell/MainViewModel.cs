/*
 * Builds the application's root view model. The constructor fills the SimpleIoc container with
 * settings, help, dialog, dispatcher and communicator services, then creates the page view models
 * from those registrations, so each registration has to come before anything that resolves it. The
 * serial, TCP and UDP transports are wrapped in one SelectableCommunicator, which becomes the
 * default ICommunicator for most view models, and each transport also stays reachable under its
 * own key. Most view models are then handed to a PropertySetter, some with a suffix per instance.
 * Some properties are built lazily on first read, and two handlers act at run time: one answers
 * serial data, the other starts or stops the IP stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using GalaSoft.MvvmLight;
using SoldeNia.Core.Desktop.Services;
using SoldeNia.Core.Desktop.ViewModels;
using SoldeNiaRayfinControl.Models;
using SoldeNiaTools;
using SoldeNiaTools.Communicators;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Enums;
using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Extras.IOC;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Extras.Messaging.Services;
using SoldeNiaTools.Extras.Models;
using SoldeNiaTools.Helpers;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Messaging.Interfaces;
using SoldeNiaTools.Messaging.Models;
using SoldeNiaTools.Models;
using SoldeNiaTools.Services;
using SoldeNiaTools.Settings;
using SoldeNiaTools.Settings.Interfaces;
using SoldeNiaTools.SoldeNiaLive.Factories;
using SoldeNiaTools.SoldeNiaLive.Interfaces;
using SoldeNiaTools.SoldeNiaLive.Models;
using SoldeNiaTools.SoldeNiaLive.Services;
using SoldeNiaTools.SoldeNiaLive.ViewModels;
using SoldeNiaTools.SubCUI.Controls;
using SoldeNiaTools.SubCUI.Models;
using SoldeNiaTools.SubCUI.Services;
using SoldeNiaTools.SubCUI.ViewModels;
using SoldeNiaTools.ViewModels;
using SoldeNiaTools.Zeroconf;

namespace App.Shell
{
    /// <summary>
    /// Acts as an INotifier so that the MessageRouter can receive the progress messages the
    /// constructor sends while it builds everything.
    /// </summary>
    public sealed class MainViewModel : ObservableObject, INotifier
    {
        /// <summary>
        /// Set once in the constructor and passed to CameraSelectionModel, which shares it with the
        /// discovery browser.
        /// </summary>
        private readonly CameraDiscoveryViewModel cameraDiscovery;
        /// <summary>
        /// The TCP, serial and UDP transports behind a single communicator; it is also the default
        /// ICommunicator in the container.
        /// </summary>
        private readonly SelectableCommunicator selectableCommunicator;
        private int activeSlideIndex;
        /// <summary>
        /// Kept as a field because OnSerialDataReceived replies through it and GetSerial hands it
        /// to the container on each resolution.
        /// </summary>
        private SoldeNiaTeensySerial serial;
        private SoldeNiaTools.SubCUI.Services.DataWizardService dataWizardService;
        private bool inspectionSuiteToggle;
        private SimpleIoc ioc;
        /// <summary>
        /// Backing fields from here through rayfinVM stay null until their lazy property is first
        /// read; after that the same instance is returned every time.
        /// </summary>
        private PanTiltControlViewModel panTiltVM;
        private SoldeNiaTools.SoldeNiaLive.ViewModels.LiveSourceVM liveSourceVM;
        private WindowViewModel mainWindowVM;
        private CameraViewModel rayfinVM;
        /// <summary>
        /// Read by GetTcpClient when the container resolves the keyed TCP communicator, and passed
        /// to EthernetVM and NetworkVM.
        /// </summary>
        private SoldeNiaObservableTCPClient tcpClient;

        public MainViewModel()
        {
            NmeaDefinitions = new List<NmeaDefinition>();

            // Stored in a static property, so every instance writes it and the last one built
            // wins.
            DeploymentEnvironment = Deploy.GetDeploymentEnvironment();

            // The feature toggles depend on the deployment environment, so that value has to be
            // read first; InspectionSuiteToggle is set from these toggles at the end of the
            // constructor.
            Features = new FeatureToggler(new System.IO.FileInfo(ResourceStrings.agp(222090914)), DeploymentEnvironment);
            // The version shown is the ProductVersion of the entry assembly's file, not of this
            // library.
            var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            Version = versionInfo.ProductVersion;
            new MPLATFORMLib.MFileClass();
            ioc = SimpleIoc.Default;
            // The router gets this instance before the first SendNotification call below.
            MessageRouter.Instance.Add(new INotifier[] { this });

            SendNotification(ResourceStrings.agp(222090889));

            // The SubCXDoc factory is registered only when the container has no ISettingsService
            // yet.
            if (!ioc.IsRegistered<ISettingsService>()) {
                ioc.Register<SubCXDoc>(() => new SubCXDoc(ResourceStrings.agp(222090843), append: false));

                SendNotification(ResourceStrings.agp(222090863));
            }

            // The help repository is built from XML documents; the same service then backs both
            // IHelpService and ILoader<string, string>.
            var helpService = new XMLHelpService(new SubCXDoc(ResourceStrings.agp(222090873), append: false));
            helpService.AddToRepository(new SubCXDoc(ResourceStrings.agp(222090843), append: false));
            helpService.AddToRepository(new SubCXDoc(ResourceStrings.agp(222090873), append: false));

            SendNotification(ResourceStrings.agp(222090789));

            // These guards keep an existing registration, so a help service registered earlier
            // takes precedence over this one.
            if (!ioc.IsRegistered<IHelpService>()) {
                ioc.Register<IHelpService>(() => helpService);
            }

            if (!ioc.IsRegistered<ILoader<string, string>>()) {
                ioc.Register<ILoader<string, string>>(() => helpService);
            }

            // Most view models below and the lazy properties ask for IDispatcher, so it has to be
            // registered before any of them is created.
            ioc.Register<IDispatcher>(() => new WindowThreadDispatcher());

            if (!ioc.IsRegistered<IDialogService>()) {
                ioc.Register<IDialogService, SoldeNiaDialogService>();
            }

            ioc.Register<IDialogService, SoldeNiaDialogService>();

            // The detector is created once here. The two factories that follow return this same
            // instance, whether it is resolved as the concrete type or as the interface.
            InputDetector = ioc.CreateInstance<InputDetectionService>();

            ioc.Register<InputDetectionService>(GetInputDetector);
            ioc.Register<IInputDetector>(GetInputDetectorInterface);

            // Gives the message IOC the dialog service resolved now, so both containers hold the
            // same dialog instance.
            MessageIOC.Instance.Add(MessageTypes.DialogService, ioc.GetInstance<IDialogService>(), null);

            // Any string resolved from the container without a key gets this fixed value.
            ioc.Register<string>(() => "\x4\x2\x6\x3\x5\x5\x2\x6\x6\x8\x3");

            // Resolving these three here makes the container create them up front; SimpleIoc's
            // GetInstance throws if a type has no registration.
            ioc.GetInstance<ISettingsService>();
            ioc.GetInstance<IHelpService>();
            ioc.GetInstance<IDialogService>();

            SendNotification(ResourceStrings.agp(222090766));

            EthernetVMFactory.Create(0, ioc);

            SendNotification(ResourceStrings.agp(222090768));

            // Each send waits 100 ms afterwards, and the master timeout is one second. The Output
            // delegate returns its input unchanged, and the Prepend and Append texts come from
            // resource strings.
            var teensySerial = new SoldeNiaTeensySerial(new SerialAppender()) {
                Prepend = ResourceStrings.agp(222091259),
                Append = ResourceStrings.agp(222090085),

                Output = (output) => output,

                SleepAfterSend = TimeSpan.FromMilliseconds(100),
                MasterTimeout = TimeSpan.FromSeconds(1)
            };
            serial = teensySerial;

            // Incoming serial text goes to OnSerialDataReceived, which may answer on the same
            // port.
            serial.DataReceived += OnSerialDataReceived;

            // Serial notifications are only written to the console, as "sender says message".
            serial.Notify += (sender, e) => Console.WriteLine($@"{sender} says {e}");

            SendNotification(ResourceStrings.agp(222091250));

            tcpClient = new SoldeNiaObservableTCPClient();

            var udp = new SubCUDP();

            // The array holds the TCP client, the serial port and UDP, in that order.
            selectableCommunicator = new SelectableCommunicator(new ICommunicator[] { tcpClient, serial, udp });

            MessageRouter.Instance.Add(new INotifier[] { selectableCommunicator });

            // The unkeyed ICommunicator is the selectable one; the three keyed registrations
            // return the single transports. Because these are factories over fields, each
            // resolution returns the current object.
            ioc.Register<ICommunicator>(GetSelectableCommunicator);
            ioc.Register<ICommunicator>(GetTcpClient, ResourceStrings.agp(222090969));
            ioc.Register<ICommunicator>(GetSerial, ResourceStrings.agp(222090927));
            ioc.Register<ICommunicator>(() => udp, ResourceStrings.agp(222090947));

            SendNotification(ResourceStrings.agp(222091221));

            // The connection view model is built on the raw serial port, not on the selectable
            // communicator.
            SerialVM = new RayfinConnectionViewModel(null, serial, ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>(), ResourceStrings.agp(222091198));

            SendNotification(ResourceStrings.agp(222091151));

            EthernetVM = ioc.CreateInstance<CameraConnectionViewModel>(tcpClient);

            // OnIpStreamToggled is passed to EthernetVM through afv.
            EthernetVM.afv(OnIpStreamToggled);

            // Starts as a factory that returns null. OnIpStreamToggled replaces it with the parsed
            // camera address when the stream is turned on, and removes it when the stream is
            // turned off.
            ioc.Register<IPAddress>(() => null);
            ioc.Register<IEnumerable<Tuple<Type, string, ICommunicator>>>(() => new List<Tuple<Type, string, ICommunicator>>());

            NetworkVM = new NetworkSettingsViewModel(tcpClient, ioc.GetInstance<IDialogService>());

            SendNotification(ResourceStrings.agp(222091157));

            // Both auxiliary ports share the selectable communicator and are told apart only by
            // index 0 or 1.
            Aux0VM = new SerialDeviceViewModel(selectableCommunicator, 0);
            Aux1VM = new SerialDeviceViewModel(selectableCommunicator, 1);

            SendNotification(ResourceStrings.agp(222091131));

            var browser = new OnoBrowser();

            cameraDiscovery = new CameraDiscoveryViewModel(browser, ioc.GetInstance<IDispatcher>());
            CameraTypeManager = new CameraSelectionModel(selectableCommunicator, cameraDiscovery, ioc.GetInstance<IDispatcher>());

            CameraTypeManager.jq(OnCameraTypeChanged);

            SendNotification(ResourceStrings.agp(222091101));

            // Every channel gets the unkeyed, selectable communicator. Their resource ids are the
            // same ones used as PropertySetter suffixes for Aux0VM, Aux1VM and CommandsVM0 to
            // CommandsVM3 further down.
            ExpansionOutputs = new ChannelViewModel[] {
                new ChannelViewModel(ioc.GetInstance<ISettingsService>(), ioc.GetInstance<ICommunicator>(), ResourceStrings.agp(222090109), false),
                new ChannelViewModel(ioc.GetInstance<ISettingsService>(), ioc.GetInstance<ICommunicator>(), ResourceStrings.agp(222091044), false),
                new ChannelViewModel(ioc.GetInstance<ISettingsService>(), ioc.GetInstance<ICommunicator>(), ResourceStrings.agp(222091068), false),
                new ChannelViewModel(ioc.GetInstance<ISettingsService>(), ioc.GetInstance<ICommunicator>(), ResourceStrings.agp(222091060), false)
            };

            SendNotification(ResourceStrings.agp(222091020));

            IPStreamVM = new SoldeNiaTools.SoldeNiaLive.ViewModels.EthernetInputVM(0, ioc.GetInstance<SoldeNiaFileClass>(ResourceStrings.agp(222090109)), ioc.GetInstance<IDialogService>(), SoldeNiaLogger.Instance);

            // Registered as a factory over the property, so every ILiveSource resolved afterwards
            // is the same IPStreamVM object.
            ioc.Register<ILiveSource>(() => IPStreamVM);

            // InputVM and PreviewVM get the same two inputs: the IP stream and the file source
            // stored under the same key that was used for IPStreamVM.
            InputVM = new InputViewModel(ioc.GetInstance<ISettingsService>(), ResourceStrings.agp(222090109),
                new IPreviewInput[] {
                   ioc.GetInstance<ILiveSource>(), ioc.GetInstance<IFileClass>(ResourceStrings.agp(222090109))
                });

            PreviewVM = new SoldeNiaTools.SoldeNiaLive.ViewModels.PreviewVM(new MPLATFORMLib.MPreviewClass(), new IPreviewInput[] {
                ioc.GetInstance<ILiveSource>(),
                ioc.GetInstance<IFileClass>(ResourceStrings.agp(222090109))
            }, ioc.GetInstance<IDispatcher>(), 0);

            SendNotification(ResourceStrings.agp(222091029));

            // KongsbergPanTiltVM reads CommunicatorVM.Communicator when it is first created, so
            // CommunicatorVM must exist before the PropertySetter block reads that property.
            CommunicatorVM = new CommunicatorSelectionViewModel(selectableCommunicator, ioc.GetInstance<ISettingsService>(), ioc.GetInstance<IDialogService>(),
                ioc.GetInstance<IHelpService>());
            StillSettingsVM = new BurstSettingsViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IDispatcher>());
            VideoSettingsVM = new RecordingSettingsViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IDispatcher>());
            LocaleVM = new ClockSyncViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>());
            LEDSettingsVM = new StrobeLampViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>());
            SystemInfoVM = new DeviceStatusViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>());
            NetworkStreamVM = new RtspStreamViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<IDialogService>());
            CommandsVM0 = new CommandSetVM(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>(), 0);
            CommandsVM1 = new CommandSetVM(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>(), 1);
            CommandsVM2 = new CommandSetVM(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>(), 2);
            CommandsVM3 = new CommandSetVM(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>(), 3);
            DiveInterfaceVM = new EventLogViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>());
            BurstVM = new BurstCaptureViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>());
            SystemOpsVM = new RayfinSettingsViewModel(selectableCommunicator, ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>());
            // RayfinVM is given this instance when it is created lazily, so it has to be assigned
            // before RayfinVM is first read in the PropertySetter block.
            CameraGenerationService = new CameraInfoViewModel(selectableCommunicator);
            DigitalPTZVM = new DigitalPtzVM(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>());

            // These four are built by the container from its current registrations, not with
            // explicit arguments.
            LaserVM = ioc.CreateInstance<LaserControlViewModel>();

            ExpansionVM = ioc.CreateInstance<ExpansionPortViewModel>();

            WhiteBalanceVM = ioc.CreateInstance<WhiteBalanceViewModel>();

            NasVM = ioc.CreateInstance<NasSettingsViewModel>();

            #region Tag Loader

            // Tags are loaded from their own XML document through a TagLoader.
            TagsVM = ioc.CreateInstance<SoldeNia.Core.Desktop.ViewModels.TagsVM>(new TagLoader(new SubCXDoc(ResourceStrings.agp(222091515), append: false)));

            #endregion

            VideoOutputSettingsVM = new VideoOutputViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IDispatcher>());
            ScriptingVM = new ScriptEditorViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IDispatcher>());
            UDPComms = new ConnectionViewModel(ioc.GetInstance<ISettingsService>(), udp);
            DataLoggingVM = ioc.CreateInstance<LoggingViewModel>();

            IMUVM = ioc.CreateInstance<ImuOrientationViewModel>();

            FocusVM = ioc.CreateInstance<FocusViewModel>();

            // The relay service is registered as INotifier and also passed to the connection
            // monitor and the data collection view model. That makes all three refer to one
            // instance.
            var relayService = ioc.CreateInstance<DataRelayService>();

            ioc.Register<INotifier>(() => relayService);

            // The monitor gets the selectable communicator, a new UDP object separate from the
            // shared one, and the relay service.
            new ConnectionMonitor(ioc.GetInstance<ICommunicator>(), new SubCUDP(), relayService);

            // The data wizard gets a collection view model with the relay service and the value 1,
            // plus a selection view model. It is assigned through the property setter, which
            // raises change notification.
            DataWizardService = ioc.CreateInstance<SoldeNiaTools.SubCUI.Services.DataWizardService>(
                    ioc.CreateInstance<DataIOCollectionVM>(relayService, 1),
                    ioc.CreateInstance<DataSelectionVM>(),
                    ResourceStrings.agp(222091468));

            // ReviewVM is given the two handlers, so it can subscribe to RayfinVM's events without
            // holding RayfinVM itself.
            ReviewVM = new ReviewViewModel(AttachRayfinHandler, DetachRayfinHandler, selectableCommunicator, ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IDispatcher>());

            SendNotification(ResourceStrings.agp(222091456));

            // Reading RayfinVM and KongsbergPanTiltVM below creates them, because both are lazy
            // properties.
            var propertySetter = new PropertySetter(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<IDispatcher>())
            {
                UseBoundary = true,
                MatchBeginning = true
            };

            // The first read of RayfinVM builds the camera view model here, with the
            // CameraGenerationService and Features that already exist.
            propertySetter.ReactiveObjects.Add(RayfinVM);

            propertySetter.ReactiveObjects.Add(EthernetVM);

            propertySetter.ReactiveObjects.Add(StillSettingsVM);
            propertySetter.ReactiveObjects.Add(VideoOutputSettingsVM);
            propertySetter.ReactiveObjects.Add(VideoSettingsVM);
            propertySetter.ReactiveObjects.Add(LEDSettingsVM);

            propertySetter.ReactiveObjects.Add(LocaleVM);
            propertySetter.ReactiveObjects.Add(LaserVM);

            propertySetter.ReactiveObjects.Add(SystemInfoVM);

            propertySetter.ReactiveObjects.Add(CommandsVM0);
            propertySetter.ReactiveObjects.Add(CommandsVM1);
            propertySetter.ReactiveObjects.Add(CommandsVM2);
            propertySetter.ReactiveObjects.Add(CommandsVM3);
            propertySetter.ReactiveObjects.Add(DiveInterfaceVM);
            propertySetter.ReactiveObjects.Add(ReviewVM);
            propertySetter.ReactiveObjects.Add(SystemOpsVM);

            propertySetter.ReactiveObjects.Add(CameraGenerationService);
            propertySetter.ReactiveObjects.Add(DigitalPTZVM);
            propertySetter.ReactiveObjects.Add(BurstVM);
            propertySetter.ReactiveObjects.Add(WhiteBalanceVM);

            propertySetter.ReactiveObjects.Add(NasVM);
            propertySetter.ReactiveObjects.Add(NetworkStreamVM);
            propertySetter.ReactiveObjects.Add(Aux0VM);
            propertySetter.ReactiveObjects.Add(Aux1VM);
            // The first read builds the pan-tilt view model on the communicator chosen in
            // CommunicatorVM at this moment.
            propertySetter.ReactiveObjects.Add(KongsbergPanTiltVM);

            propertySetter.ReactiveObjects.Add(DataLoggingVM);

            propertySetter.ReactiveObjects.Add(IMUVM);

            // These suffixes keep view models of the same type apart: the aux ports and the four
            // command sets each get a distinct id.
            propertySetter.AppendPropertyName.Add(Aux0VM, ResourceStrings.agp(222090109));
            propertySetter.AppendPropertyName.Add(Aux1VM, ResourceStrings.agp(222091044));
            propertySetter.AppendPropertyName.Add(CommandsVM0, ResourceStrings.agp(222090109));
            propertySetter.AppendPropertyName.Add(CommandsVM1, ResourceStrings.agp(222091044));
            propertySetter.AppendPropertyName.Add(CommandsVM2, ResourceStrings.agp(222091068));
            propertySetter.AppendPropertyName.Add(CommandsVM3, ResourceStrings.agp(222091060));

            propertySetter.ReactiveObjects.Add(ScriptingVM);
            propertySetter.ReactiveObjects.Add(FocusVM);

            // Each expansion channel is added with its own Id as suffix, in the same way as the
            // command sets above.
            foreach (var output in ExpansionOutputs) {
                propertySetter.ReactiveObjects.Add(output);
                propertySetter.AppendPropertyName.Add(output, output.Id);
            }

            propertySetter.ReactiveObjects.Add(ExpansionVM);

            // Writes an entry to the Windows event log, with source and message taken from
            // resource strings.
            EventLog.WriteEntry(ResourceStrings.agp(222091453), ResourceStrings.agp(222091403));

            // Set from the feature file read at the start of the constructor; the setter raises
            // change notification.
            InspectionSuiteToggle = Features.IsFeatureOn(ResourceStrings.agp(222091415));

            SendNotification(ResourceStrings.agp(222091361));
        }

        public event EventHandler<NotifyEventArgs> Notify;

        /// <summary>
        /// Static, so any code can read it without an instance; it holds whatever value the last
        /// constructor stored.
        /// </summary>
        public static DeploymentEnvironments DeploymentEnvironment { get; private set; }

        public int ActiveSlideIndex {
            get => activeSlideIndex;
            // ObservableObject.Set stores the value and raises PropertyChanged only when the new
            // value differs from the current one.
            set => Set(ResourceStrings.agp(222091331), ref activeSlideIndex, value);
        }

        /// <summary>
        /// Each read builds a new view model. The `as` cast gives null whenever the default
        /// communicator is not a SoldeNiaObservableSerial.
        /// </summary>
        public SerialAddressViewModel AddressVM => new SerialAddressViewModel(ioc.GetInstance<ISettingsService>(),
                    ioc.GetInstance<ICommunicator>() as SoldeNiaObservableSerial, ioc.GetInstance<IDispatcher>());

        public SerialDeviceViewModel Aux0VM { get; }

        public SerialDeviceViewModel Aux1VM { get; }

        public BurstCaptureViewModel BurstVM { get; }

        public CameraInfoViewModel CameraGenerationService { get; }

        public CameraSelectionModel CameraTypeManager { get; }

        public CommandSetVM CommandsVM0 { get; }

        public CommandSetVM CommandsVM1 { get; }

        public CommandSetVM CommandsVM2 { get; }

        public CommandSetVM CommandsVM3 { get; }

        /// <summary>
        /// Resolved on each read, so this always returns the current unkeyed registration, the
        /// selectable communicator.
        /// </summary>
        public ICommunicator Communicator => ioc.GetInstance<ICommunicator>();

        public CommunicatorSelectionViewModel CommunicatorVM { get; }

        /// <summary>
        /// No constructor step assigns this property, and it has no setter.
        /// </summary>
        public DataConsolidator DataConsolidator { get; }

        public LoggingViewModel DataLoggingVM { get; private set; }

        public SoldeNiaTools.SubCUI.Services.DataWizardService DataWizardService {
            get => dataWizardService;
            private set => Set(ResourceStrings.agp(222091308), ref dataWizardService, value);
        }

        public DigitalPtzVM DigitalPTZVM { get; }

        public EventLogViewModel DiveInterfaceVM { get; }

        public CameraConnectionViewModel EthernetVM { get; }

        public ChannelViewModel[] ExpansionOutputs { get; }

        public ExpansionPortViewModel ExpansionVM { get; }

        public FeatureToggler Features { get; }

        public FocusViewModel FocusVM { get; }

        public ImuOrientationViewModel IMUVM { get; private set; }

        public InputDetectionService InputDetector { get; }

        public InputViewModel InputVM { get; }

        public bool InspectionSuiteToggle {
            get => inspectionSuiteToggle;
            set => Set(ResourceStrings.agp(222091316), ref inspectionSuiteToggle, value);
        }

        public SoldeNiaTools.SoldeNiaLive.ViewModels.EthernetInputVM IPStreamVM { get; }

        /// <summary>
        /// Built on the first read and cached after that; later changes to
        /// CommunicatorVM.Communicator do not reach the cached instance.
        /// </summary>
        public PanTiltControlViewModel KongsbergPanTiltVM => panTiltVM ?? (panTiltVM = new PanTiltControlViewModel(CommunicatorVM.Communicator));

        public LaserControlViewModel LaserVM { get; }

        public StrobeLampViewModel LEDSettingsVM { get; }

        /// <summary>
        /// Lazily builds a live source view model around a container-created SoldeNiaLiveSource,
        /// using index 0 and the shared dispatcher.
        /// </summary>
        public SoldeNiaTools.SoldeNiaLive.ViewModels.LiveSourceVM LiveSourceVM => liveSourceVM ?? (liveSourceVM =
                new SoldeNiaTools.SoldeNiaLive.ViewModels.LiveSourceVM(ioc.CreateInstance<SoldeNiaLiveSource>(), 0, ioc.GetInstance<IDispatcher>()));

        public ClockSyncViewModel LocaleVM { get; }

        /// <summary>
        /// The window view model subscribes to application exit through the delegate it is given.
        /// Each handler it passes is attached to Application.Current.Exit, so Application.Current
        /// must exist when this property is first read.
        /// </summary>
        public WindowViewModel MainWindowVM => mainWindowVM ?? (mainWindowVM = new WindowViewModel(ioc.GetInstance<ISettingsService>(),
                ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>(),
                handler => Application.Current.Exit += (sender, e) => handler(sender, e),
                ioc.GetInstance<ICommunicator>(), 1280, 720, ResourceStrings.agp(222091288)));

        public NasSettingsViewModel NasVM { get; }

        public RtspStreamViewModel NetworkStreamVM { get; }

        public NetworkSettingsViewModel NetworkVM { get; }

        /// <summary>
        /// Starts as an empty list; nothing in this class adds entries to it.
        /// </summary>
        public List<NmeaDefinition> NmeaDefinitions { get; }

        public SoldeNiaTools.SoldeNiaLive.ViewModels.OnvifCameraService OnvifCameraService { get; private set; }

        public SoldeNiaTools.SoldeNiaLive.ViewModels.PreviewVM PreviewVM { get; }

        /// <summary>
        /// Created with an empty string and the shared services. It is first read during
        /// construction, so it normally exists before any binding asks for it.
        /// </summary>
        public CameraViewModel RayfinVM => rayfinVM ?? (rayfinVM = new CameraViewModel(ioc.GetInstance<ICommunicator>(), ioc.GetInstance<ISettingsService>(),
                string.Empty, ioc.GetInstance<IDialogService>(), ioc.GetInstance<IHelpService>(), ioc.GetInstance<IDispatcher>(),
                CameraGenerationService, Features));

        public ReviewViewModel ReviewVM { get; }

        public ScriptEditorViewModel ScriptingVM { get; }

        public RayfinConnectionViewModel SerialVM { get; }

        public BurstSettingsViewModel StillSettingsVM { get; }

        public DeviceStatusViewModel SystemInfoVM { get; }

        public RayfinSettingsViewModel SystemOpsVM { get; }

        public SoldeNia.Core.Desktop.ViewModels.TagsVM TagsVM { get; }

        public ConnectionViewModel UDPComms { get; }

        public string Version { get; }

        public VideoOutputViewModel VideoOutputSettingsVM { get; }

        public RecordingSettingsViewModel VideoSettingsVM { get; }

        public WhiteBalanceViewModel WhiteBalanceVM { get; }

        private void OnCameraTypeChanged(object sender, string e) {
        }

        /// <summary>
        /// When nobody has subscribed, Notify is null and the message is dropped without error.
        /// Every message is sent with the Debug type.
        /// </summary>
        private void SendNotification(string message) => Notify?.Invoke(this, new NotifyEventArgs(message, MessageTypes.Debug));

        /// <summary>
        /// Factory for the container; it returns the property, so it has to run after InputDetector
        /// has been assigned.
        /// </summary>
        private InputDetectionService GetInputDetector() {
            return InputDetector;
        }

        private IInputDetector GetInputDetectorInterface() {
            return InputDetector;
        }

        /// <summary>
        /// Both tests must pass: the text has to begin with a fixed prefix and match a pattern,
        /// where the match ignores case and whitespace in the pattern. The reply task is not
        /// awaited, so the handler returns at once.
        /// </summary>
        private void OnSerialDataReceived(object sender, string data) {
            if (data.StartsWith(ResourceStrings.agp(222091748)) &&
                    Regex.Match(data, ResourceStrings.agp(222091772), RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace).Success) {
                serial.SendAsync(ResourceStrings.agp(222091740));
            }
        }

        /// <summary>
        /// These factories read the field when the container resolves them, not when they are
        /// registered.
        /// </summary>
        private ICommunicator GetSelectableCommunicator() => selectableCommunicator;

        private ICommunicator GetTcpClient() => tcpClient;

        private ICommunicator GetSerial() => serial;

        /// <summary>
        /// A null value changes nothing. True restarts the stream at the entered address, and false
        /// stops it and removes the address registration.
        /// </summary>
        private async void OnIpStreamToggled(object sender, bool? enabled) {
            if (enabled == true) {
                // Text that does not parse as an address is not streamed from.
                if (!IPAddress.TryParse(EthernetVM.IPAddress, out var address)) return;

                // The old registration is removed first, so the new factory replaces it and the
                // address registered here is the only IPAddress in the container.
                if (ioc.IsRegistered<IPAddress>()) {
                    ioc.Unregister<IPAddress>();
                }
                ioc.Register<IPAddress>(() => address);

                // IsStarted is nullable: "!= false" stops both a running stream and one in an
                // unknown state. The start that follows runs only if IsStarted is not true after
                // the stop, and it uses a URI of prefix, address and suffix.
                if (IPStreamVM.IsStarted != false) await IPStreamVM.StopAsync();
                if (IPStreamVM.IsStarted != true) await IPStreamVM.StartAsync(new Uri($@"{ResourceStrings.agp(222090523)}{EthernetVM.IPAddress}{ResourceStrings.agp(222090989)}"));
            }
            else if (enabled == false) {
                // Stopping comes before the address is removed. After this, no IPAddress
                // registration is left, not even the null one from the constructor.
                if (IPStreamVM.IsStarted != false) await IPStreamVM.StopAsync();

                if (ioc.IsRegistered<IPAddress>()) {
                    ioc.Unregister<IPAddress>();
                }
            }
        }

        /// <summary>
        /// The handler is passed to RayfinVM as it is, so detaching it removes what attaching added.
        /// </summary>
        private void AttachRayfinHandler(EventHandler<string> handler) => RayfinVM.ats(handler);

        /// <summary>
        /// The counterpart of AttachRayfinHandler. ReviewVM receives both delegates in the
        /// constructor, and the first use creates RayfinVM lazily if it does not exist yet.
        /// </summary>
        private void DetachRayfinHandler(EventHandler<string> handler) => RayfinVM.atu(handler);
    }
}
