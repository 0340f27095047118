using System;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

using Microsoft.Extensions.Logging;

using ElraLor.Abstractions.Files;
using ElraLor.Abstractions.Processes;
using ElraLor.Abstractions.Registry;
using Microsoft.Win32;
using ElraLor.LiveSync.Revit.Threading;
using ElraLor.LiveSync.Revit.Data;
using ElraLor.LiveSync.Revit.Export;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Attributes;
using ElraLor.LiveSync.Revit.Export.Materials;
using ElraLor.LiveSync.Revit.Entities;

namespace ElraLor.LiveSync.Revit.LiveSync
{
  public class LiveSyncManager
  {
    readonly IRevitLiveUi ui;
    readonly AxogramManager axogramManager;
    readonly LumionViewManager lumionViewManager;
    readonly ILogger<LiveSyncManager> logger;
    readonly ILoggerFactory loggerFactory;
    readonly IFileProvider fileProvider;
    readonly IProcessProvider processProvider;
    readonly IRegistryProvider registryProvider;
    readonly AdditionalRenderAppearancePaths additionalRenderAppearancePaths;
    readonly EndPoints endPoints;
    readonly RevitVersionInformation revitVersion;
    readonly IActApp actApp;
    readonly IApiDispatcher apiDispatcher;
    readonly IDataStorageProvider dataStorageProvider;
    readonly LumionVersionInformation lumionVersion;
    readonly ILiveSyncConnectionFactory liveSyncConnectionFactory;
    readonly OptionsConfiguration optionsConfiguration;

    /// <summary>
    /// Minimum Lumion version supported by LiveSync. Lumion v9.0 is also required to use plannin workflow (to have viewports with correct data)
    /// </summary>
    public static readonly Version MinimumRequiredLumionProVersion = new Version("9.0");

    /// <summary>
    ///  Min Lumion version needed to use direct connect with Lumion
    /// </summary>
    public static readonly Version MinimumLumionProVersionSupportingLiveSync = new Version("26.0");

    /// <summary>
    /// Minimum LumionPro version to be compatible with the current version of livesync plugin
    /// </summary>
    public const string MinimumSupportedLumionProVersion = "2023.0";

    /// <summary>
    /// Current live session
    /// </summary>
    RevitLiveDocument? currentLiveDocument;

    /// <summary>
    /// Current live connection object.
    /// </summary>
    IDisposable? currentProducer;

    public LiveSyncManager(
      IRevitLiveUi revitLiveUi,
      AxogramManager axogramManager,
      LumionViewManager lumionViewManager,
      ILogger<LiveSyncManager> logger,
      ILoggerFactory loggerFactory,
      IFileProvider fileProvider,
      IProcessProvider processProvider,
      IRegistryProvider registryProvider,
      AdditionalRenderAppearancePaths additionalRenderAppearancePaths,
      RevitVersionInformation revitVersion,
      LumionVersionInformation lumionVersion,
      EndPoints endPoints,
      IActApp actApp,
      IApiDispatcher apiDispatcher,
      IDataStorageProvider dataStorageProvider,
      ILiveSyncConnectionFactory liveSyncConnectionFactory,
      OptionsConfiguration optionsConfiguration)
    {
      ui = revitLiveUi;
      this.axogramManager = axogramManager;
      this.lumionViewManager = lumionViewManager;
      this.logger = logger;
      this.loggerFactory = loggerFactory;
      this.fileProvider = fileProvider;
      this.processProvider = processProvider;
      this.registryProvider = registryProvider;
      this.additionalRenderAppearancePaths = additionalRenderAppearancePaths;
      this.revitVersion = revitVersion;
      this.lumionVersion = lumionVersion;
      this.endPoints = endPoints;
      this.actApp = actApp;
      this.apiDispatcher = apiDispatcher;
      this.dataStorageProvider = dataStorageProvider;
      this.liveSyncConnectionFactory = liveSyncConnectionFactory;
      this.optionsConfiguration = optionsConfiguration;
    }

    public void OnStartup(UIControlledApplication revitApp)
    {
      revitApp.ViewActivated += OnViewActivated;
      revitApp.Idling += OnIdling;
      revitApp.ControlledApplication.DocumentChanged += OnDocumentChanged;
      revitApp.ControlledApplication.DocumentClosing += OnDocumentClosing;
      revitApp.ControlledApplication.DocumentSavedAs += OnDocumentSavedAs;
      revitApp.ControlledApplication.DocumentReloadedLatest += OnDocumentReloadedLatest;
      revitApp.ControlledApplication.DocumentSynchronizedWithCentral += OnDocumentReloadedLatest;
    }

    public void OnShutdown(UIControlledApplication revitApp)
    {
      StopAllConnections(false);
      revitApp.ViewActivated -= OnViewActivated;
      revitApp.Idling -= OnIdling;
      revitApp.ControlledApplication.DocumentChanged -= OnDocumentChanged;
      revitApp.ControlledApplication.DocumentClosing -= OnDocumentClosing;
      revitApp.ControlledApplication.DocumentSavedAs -= OnDocumentSavedAs;
      revitApp.ControlledApplication.DocumentReloadedLatest -= OnDocumentReloadedLatest;
      revitApp.ControlledApplication.DocumentSynchronizedWithCentral -= OnDocumentReloadedLatest;
    }

    /// <summary>
    /// Current live document's camera synchronization state. Set to <c>null</c> if there is no live document.
    /// </summary>
    public bool CameraSync
    {
      get
      {
        return currentLiveDocument?.CameraSyncEnabled ?? false;
      }
      set
      {
        if (currentLiveDocument != null)
        {
          currentLiveDocument.CameraSyncEnabled = value;
          ui.Update(currentLiveDocument.GetUiState());
        }
      }
    }

    /// <summary>
    /// Start new live session or pause/resume current session.
    /// </summary>
    public void StartPauseResume(UIDocument uiDoc, LiveSyncConnectionType connType)
    {
      var doc = uiDoc.Document;

      if (currentLiveDocument != null) //live sync is running
      {
        if (Equals(currentLiveDocument.Document, doc) && currentLiveDocument.ConnectionType == connType)
        {
          currentLiveDocument.PauseResume();
          ui.Update(currentLiveDocument.GetUiState());
        }
        else
        {
          throw new InvalidOperationException("Can't start two live sync connections at the same time");
        }
      }
      else //need to start new live sync
      {
        if (!CheckHosts())
        {
          ui.ShowHosts();
          return;
        }

        ILiveSyncProducer? producer = null;
        try
        {
          LiveSyncNET.DocumentType liveSyncDocumentType;
          if (connType == LiveSyncConnectionType.LumionPro)
          {
            if (string.IsNullOrEmpty(doc.PathName)) //document need to be saved
            {
              ui.ShowSaveFirst();
              return;
            }

            if (!CheckLumionVersion(out liveSyncDocumentType))
            {
              return; //user does not want to start Lumion
            }
          }
          else if (connType == LiveSyncConnectionType.Axogram)
          {
            if (!axogramManager.ValidateDrivers())
            {
              logger.LogWarning("Terminating Axogram start - drivers not accepted");
              return;
            }

            producer = liveSyncConnectionFactory.CreateConnection(new RevitProducer(apiDispatcher, dataStorageProvider, doc));

            if (!axogramManager.Open(producer.Port, producer.ProducerId))
            {
              logger.LogWarning("Axogram was not started successfully");
              ui.ShowAxogramStartFailed();
              return;
            }

            liveSyncDocumentType = LiveSyncNET.DocumentType.kLumion;
          }
          else if (connType == LiveSyncConnectionType.LumionView)
          {
            if (!lumionViewManager.Open())
            {
              logger.LogWarning("Lumion View was not started successfully");
              return;
            }

            liveSyncDocumentType = LiveSyncNET.DocumentType.kLumion;
          }
          else
          {
            throw new ArgumentOutOfRangeException(nameof(connType), connType, "invalid connection type");
          }

          //now we know existing 3d view from current document for export. If there is no view - user must create one
          var view = GetViewForExport(uiDoc);
          if (view == null)
          {
            ui.ShowSelectView();
            return;
          }

          //we need to ensure that the active view is set to 3D view - if not, ElementIds returned from RefPoints.OwnerId(); in ScheduleScaleDescriptor will be invalid
          //and it is not possible to set view visibility
          //this can typically happen after reconnection - another 3d view was activated and is current
          try
          {
            uiDoc.ActiveView = view; 
            Start(uiDoc, view, connType, liveSyncDocumentType);
            if (currentLiveDocument is null) return; // no document was opened: the producer is disposed below
            currentProducer = producer;
            producer = null; //Start was successfull so we pass ownership to current live document
          }
          catch (Exception ex)
          {
            currentLiveDocument = null;
            currentProducer = null;
            //initial export failed - notify user and cancel
            logger.LogError(ex, "LiveSyncManager.Start failed");
            ui.ShowInitialExportFailed(doc, ex);
          }
        }
        finally
        {
          producer?.Dispose();
        }
      }
    }

    void Start(UIDocument uiDocument, View3D view, LiveSyncConnectionType connType, LiveSyncNET.DocumentType documentType)
    {
      using (ISpinnerWindow? spinner = connType == LiveSyncConnectionType.Axogram ? ui.ShowSpinnerWindow() : null)
      {
        spinner?.SetMessage("LiveSync: Initializing...");

        var doc = uiDocument.Document;

        //open livesync document
        if (!TryOpenLiveSync(doc, connType, documentType, out var liveSyncDocument))
        {
          return; //document already exists, connection is already running
        }

        try
        {
          //options are loaded from registry
          var options = GetOptions(connType);

          var fileFinder = new TextureFileFinder(doc, loggerFactory.CreateLogger<TextureFileFinder>(), registryProvider, fileProvider, additionalRenderAppearancePaths);
          var materialExporter = new MaterialExporter(loggerFactory.CreateLogger<MaterialExporter>(), fileFinder);
          var lightExporter = new LightExporter();
          var cameraExporter = new CameraExporter();
          var sunPositionExporter = new SunPositionExporter();

          ILiveSyncTarget liveSyncConnector = new LiveSyncDocumentConnector(loggerFactory.CreateLogger<LiveSyncDocumentConnector>(), fileProvider, actApp)
          {
            Document = liveSyncDocument,
            ExportEdges = options.ExportEdges,
            SkipInteriorDetails = options.SkipInteriorDetails,
            EnableMaterialGrouping = connType == LiveSyncConnectionType.LumionPro
          };

          //create live sync object
          var coordinateSystemType = connType switch
          {
            LiveSyncConnectionType.LumionPro or LiveSyncConnectionType.LumionView => options.InsertionPoint switch
            {
              PointInsertionType.BasePoint => DocumentCoordinateSystem.BasePoint,
              PointInsertionType.SurveyPoint => DocumentCoordinateSystem.SurveyPoint,
              _ => throw new ArgumentException($"invalid connection type ({connType}) or insertion point ({options.InsertionPoint})")
            },
            LiveSyncConnectionType.Axogram => options.InsertionPoint switch
            {
              0 => DocumentCoordinateSystem.Origin,
              1 => DocumentCoordinateSystem.OriginWithNorthAngle,
              _ => throw new ArgumentException($"invalid connection type ({connType}) or insertion point ({options.InsertionPoint})")
            },
            _ => throw new ArgumentException($"invalid connection type ({connType}) or insertion point ({options.InsertionPoint})")
          };

          var liveDocument = new RevitLiveDocument(loggerFactory, loggerFactory.CreateLogger<RevitLiveDocument>(), revitVersion, lumionVersion)
          {
            UiDocument = uiDocument,
            Name = liveSyncDocument.Name,
            MaterialExporter = materialExporter,
            LightExporter = lightExporter,
            CameraExporter = cameraExporter,
            SunPositionExporter = sunPositionExporter,
            LiveSyncConnector = liveSyncConnector,
            ConnectionType = connType,
            CoordinateSystem = coordinateSystemType,
            CameraSyncEnabled = options.CameraSyncOnStart,
            View = view
          };

          spinner?.SetMessage("LiveSync: Exporting...");

          //do initial export
          liveDocument.Initialize(GetModelName(doc));

          ui.Update(liveDocument.GetUiState());

          currentLiveDocument = liveDocument;
        }
        catch
        {
          //initial export failed -> close live sync by deleting our document
          LiveSyncNET.DocumentCreator.DeleteDocument(liveSyncDocument.DocumentId);
          liveSyncDocument.Dispose();
          throw;
        }
      }
    }

    bool TryOpenLiveSync(Document doc, LiveSyncConnectionType connType, LiveSyncNET.DocumentType documentType, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out LiveSyncNET.DocumentWriter liveSyncDocument)
    {
      if (connType == LiveSyncConnectionType.Axogram)
      {
        liveSyncDocument = LiveSyncNET.DocumentCreator.CreateDocument(Guid.NewGuid().ToString(), documentType, LiveSyncNET.ActAppType.kAxogram);
        axogramManager.NotifyDocumentCreated();

        return liveSyncDocument != null;
      }

      if (connType == LiveSyncConnectionType.LumionView)
      {
        liveSyncDocument = LiveSyncNET.DocumentCreator.CreateDocument(Guid.NewGuid().ToString(), documentType, LiveSyncNET.ActAppType.kLumionView);
        lumionViewManager.NotifyDocumentCreated();

        return liveSyncDocument != null;
      }

      if (connType == LiveSyncConnectionType.LumionPro)
      {
        try
        {
          var name = GetModelName(doc);
          //we open existing or create new LiveSync document
          //there can be exceptions
          //errHRESULT_FROM_WIN32(ERROR_FILE_EXISTS) signal that there is already some opened document with the same name
          //errHRESULT_FROM_WIN32(ERROR_CANCELLED) - the OpenFileDialog in LiveSync connector was cancelled by user
          liveSyncDocument = LiveSyncNET.DocumentCreator.CreateDocument(name, documentType, LiveSyncNET.ActAppType.kLumion);
        }
        catch (Exception ex)
        {
          logger.LogWarning(ex, "Opening the LiveSync document failed");
          liveSyncDocument = null;
        }

        if (liveSyncDocument is not null)
        {
          return true;
        }

        //connection to Lumion exist
        var fileName = System.IO.Path.GetFileName(doc.PathName);
        ui.ShowConnectionExist(fileName!);
        return false;
      }
      else
      {
        throw new ArgumentOutOfRangeException(nameof(connType), connType, "invalid connection type");
      }
    }

    /// <summary>
    /// Get name of the exported model in Lumion and Axogram.
    /// </summary>
    static string GetModelName(Document doc)
    {
      return System.IO.Path.GetFileNameWithoutExtension(doc.PathName)! + ".dae";
    }

    /// <summary>
    /// Merge settings from registry and from some other places (like current document state or Axogram setting override) into one options object
    /// </summary>
    OptionsLive GetOptions(LiveSyncConnectionType connType)
    {
      OptionsLive options = new OptionsLive();

      options.LoadFromRegistry(registryProvider, optionsConfiguration);
      options.ApplyCustomRunProperties(connType);

      return options;
    }

    /// <summary>
    /// We prefer 3D view that is active in current UiDocument. If active view is 2D view (or there is no active view at all), we return first 3D view found in the Document.
    /// </summary>
    View3D? GetViewForExport(UIDocument uiDocument)
    {
      var view = uiDocument.ActiveView;
      //if user has active 3D view use it
      if (view is View3D view3D)
      {
        return view3D;
      }

      //if user does not have any active view or active view is 2D view, choose other 3D view in the document (first found, skip templates)
      return new FilteredElementCollector(uiDocument.Document)
            .OfClass(typeof(View3D))
            .Cast<View3D>()
            .Where(x => x is not null && !x.IsTemplate)
            .OrderBy(x => x.Name)
            .FirstOrDefault();
    }

    /// <summary>
    /// Close livesync for given document.
    /// </summary>
    public void StopConnection(Document document)
    {
      if (currentLiveDocument is not null && Equals(currentLiveDocument.Document, document))
      {
        currentLiveDocument.Stop();
        currentLiveDocument = null;
        currentProducer?.Dispose();
        currentProducer = null;
        ui.Update(DynamicRevitUiState.Default);
      }
    }

    /// <summary>
    /// Close all opened live syncs.
    /// </summary>
    public void StopAllConnections(bool updateUi=true)
    {
      if (currentLiveDocument is not null)
      {
        currentLiveDocument.Stop();
        currentLiveDocument = null;
        currentProducer?.Dispose();
        currentProducer = null;

        if (updateUi)
        {
          ui.Update(DynamicRevitUiState.Default);
        }
      }
    }

    protected void OnViewActivated(object? sender, ViewActivatedEventArgs e)
    {
      try
      {
        if (currentLiveDocument is not null && Equals(currentLiveDocument.Document, e.CurrentActiveView.Document))
        {
          currentLiveDocument.OnViewActivated(sender, e);
          ui.Update(currentLiveDocument.GetUiState());
        }
      }
      catch (Exception ex)
      {
        logger.LogError(ex, "EventHandler OnViewActivated failed");
      }
    }

    protected void OnIdling(object? sender, IdlingEventArgs e)
    {
      try
      {
        if (currentLiveDocument is null)
        {
          return;
        }

        //connection was shutdown from Lumion -> we ask revit to close LiveSync and so on
        if (currentLiveDocument.IsCloseRequested)
        {
          StopAllConnections(true);
          return;
        }
        
        currentLiveDocument.OnIdling(sender, e);
      }
      catch (Exception ex)
      {
        logger.LogError(ex, "EventHandler OnIdling failed");
      }
    }

    protected void OnDocumentChanged(object? sender, DocumentChangedEventArgs e)
    {
      try
      {
        var doc = e.GetDocument();

        if (currentLiveDocument is not null && Equals(currentLiveDocument.Document, doc))
        {
          currentLiveDocument.OnDocumentChanged(sender, e);
          ui.Update(currentLiveDocument.GetUiState());
        }
      }
      catch (Exception ex)
      {
        logger.LogError(ex, "EventHandler OnDocumentChanged failed");
      }
    }

    protected void OnDocumentClosing(object? sender, DocumentClosingEventArgs e)
    {
      try
      {
        StopConnection(e.Document);
      }
      catch (Exception ex)
      {
        logger.LogError(ex, "EventHandler OnDocumentClosing failed");
      }
    }

    protected void OnDocumentSavedAs(object? sender, DocumentSavedAsEventArgs e)
    {
      try
      {
        if (e.Status != RevitAPIEventStatus.Succeeded)
          return;

        if (currentLiveDocument is not null && Equals(currentLiveDocument.Document, e.Document) && currentLiveDocument.ConnectionType == LiveSyncConnectionType.LumionPro)
        {
          //LumionPro connection is associated with name of the document so we need to close it
          var fileName = GetModelName(e.Document);
          if (currentLiveDocument.Name != fileName)
          {
            StopConnection(e.Document);
          }
        }
      }
      catch (Exception ex)
      {
        logger.LogError(ex, "EventHandler OnDocumentSavedAs failed");
      }
    }

    void OnDocumentReloadedLatest(object? sender, RevitAPIPostDocEventArgs e)
    {
      try
      {
        if (e.Status != RevitAPIEventStatus.Succeeded)
          return;

        var doc = e.Document;

        if (currentLiveDocument is not null && Equals(currentLiveDocument.Document, doc))
        {
          currentLiveDocument.OnReloadedLatest();
          ui.Update(currentLiveDocument.GetUiState());
        }
      }
      catch (Exception ex)
      {
        logger.LogError(ex, "EventHandler OnDocumentReloadedLatest failed");
      }
    }

    /// <summary>
    /// Check contents of the hosts file for the problematic lines (we want to block this things because knowing that, that nobody would "break" Livesync).
    /// We want to discover and block also some similar blocking or IP address redirecting in the moment when revit is running.
    /// </summary>
    bool CheckHosts()
    {
      try
      {
        IFileInfo fileInfo = fileProvider.GetFileInfo(System.IO.Path.Combine(Environment.SystemDirectory, "drivers", "etc", "hosts"));
        if (fileInfo.Exists)
        {
          foreach (string line in fileInfo.ReadAllLines())
          {
            if (line.Contains("lumion.", StringComparison.OrdinalIgnoreCase) || line.Contains("lumiontech.", StringComparison.OrdinalIgnoreCase) || line.Contains("lumion3d.", StringComparison.OrdinalIgnoreCase))
            {
              return false;
            }
          }
        }
      }
      catch (Exception) //ignore exceptions from hosts file checking
      {
      }

      return true;
    }

    /// <summary>
    /// Downloads a list of ElraLor registry entries for Lumion and if there is at least one Lumion 2023.0 or higher, returns true.
    /// If no Lumion 2023.0 or higher is found, inform user to start a Lumion v2023.0 or higher and returns false. 
    /// If user has Lumion 2023.0 or higher installed but not working, false is also returned and suggested to install a newer version of Lumion
    /// </summary>
    bool CheckLumionVersion(out LiveSyncNET.DocumentType documentType)
    {
      IActAppInfo newestRunningLumion = actApp.GetNewestActiveLumion();
      if (newestRunningLumion.Version >= MinimumRequiredLumionProVersion)
      {
        documentType = newestRunningLumion.Version >= MinimumLumionProVersionSupportingLiveSync ? LiveSyncNET.DocumentType.kLumion : LiveSyncNET.DocumentType.kLumion4;
        return true;
      }

      //need to start right lumion version or the newest one
      IActAppInfo newestInstalledLumion = actApp.GetNewestInstalledLumion();
      if (newestInstalledLumion.Version < MinimumRequiredLumionProVersion || string.IsNullOrEmpty(newestInstalledLumion.Executable) || fileProvider.GetFileInfo(newestInstalledLumion.Executable!).Exists == false)
      {
        //Lumion is either not installed at all, or its executable has been removed by the user.
        if (ui.ShowLumionNeedNewerVersion())
        {
          processProvider.OpenUrl(endPoints.UrlLumionWww);
        }

        documentType = LiveSyncNET.DocumentType.kUnknown;
        return false;
      }

      if (newestRunningLumion.Hwnd != 0) //we found lumion by hwnd so it is running and not recognized for some reason, so we suggest restart
      {
        ui.ShowLumionRestart();
        documentType = LiveSyncNET.DocumentType.kUnknown;
        return false;
      }

      if (!ui.ShowLumionStart())
      {
        //user doesn't want to start Lumion and we end here
        documentType = LiveSyncNET.DocumentType.kUnknown;
        return false;
      }

      string exe = newestInstalledLumion.Executable!; //we have already checked whether the Executable is null above

      processProvider.Start(exe, "/ref:[LiveSync] /ss:[0]");
      documentType = newestInstalledLumion.Version >= MinimumLumionProVersionSupportingLiveSync ? LiveSyncNET.DocumentType.kLumion : LiveSyncNET.DocumentType.kLumion4;
      return true;
    }
  }
}
