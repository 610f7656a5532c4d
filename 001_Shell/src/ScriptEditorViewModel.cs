/*
 * Manages camera scripts through a communicator: it lists them, loads the selected one into
 * ExecutingScriptLines, runs, saves, creates and stops them, and follows a running script.
 * Requests are text commands such as scripting load "name"; replies arrive through DataReceived,
 * where the string ReceiveHandler fills Scripts, collects "script:" lines into _loadingLines and
 * joins them into LoadedScriptText on "notify:Script Loaded". The PropertyChanged handler links
 * the steps: a new SelectedScript triggers LoadScriptAsync, and IsScriptRunning turning true
 * starts a loop of two-second polls that reads the script state until "notify:Script Ended" clears
 * the flag. WaitForLoadScriptAsync and WaitForScriptEndAsync each attach a temporary handler and
 * complete a task on the matching notify message.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using App.Shell;
using SoldeNia.Extensions;
using SoldeNia.Standard.Extensions;
using SoldeNiaTools.Communicators.DataTypes;
using SoldeNiaTools.Communicators.Interfaces;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Settings.Interfaces;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

public sealed partial class ScriptEditorViewModel : ObservableObject
{
	/// <summary>
	/// One entry per line of the last loaded script, refilled by LoadScriptAsync on the dispatcher.
	/// </summary>
	private readonly ObservableCollection<string> _executingScriptLines = new ObservableCollection<string>();
	private readonly ObservableCollection<object> _scripts = new ObservableCollection<object>();
	private readonly ICommunicator _communicator;
	private readonly IDialogService _messageBoxService;
	private readonly IDispatcher _dispatchers;
	/// <summary>
	/// Created in the constructor with this view model as DataContext; WaitForScriptEndAsync turns
	/// its IsShowScriptDetails on while waiting for a run to end.
	/// </summary>
	private ScriptWindow _scriptWindow;

	public ScriptEditorViewModel(ICommunicator communicator, ISettingsService settingsService, IDialogService messageBoxService, IDispatcher dispatcher)
	{
		_communicator = communicator;
		_dispatchers = dispatcher;
		_messageBoxService = messageBoxService;

		// When already connected, the script list is requested at once instead of waiting for
		// IsConnectedChanged.
		if(communicator.IsConnected)
			HandleConnect();

		_communicator.IsConnectedChanged += ReceiveHandler;

		_communicator.DataReceived += ReceiveHandler;

		_scriptWindow = new ScriptWindow { DataContext = this }; 
		// Property changes drive the workflow: a new SelectedScript loads that script, and
		// IsScriptRunning turning true starts the polling loop.
		PropertyChanged += ReceiveHandler;
	}

	private event EventHandler ScriptLoaded;
	private event EventHandler ScriptEnded;
	private event EventHandler<bool> ScriptLoading;

	private string _executeOnStartScript = string.Empty;
	private string _script = string.Empty;
	private string _selectedScript = string.Empty;
	private bool _selectedIsExecuteOnStart;
	private bool _executeOnStart;
	private bool _isConcurrent;
	private int _whenConditionCount;

	private bool _IsEditable;
	private bool _IsPoweringDown;
	private bool _IsRebooting;
	private bool _IsScriptRunning;
	private int _scriptExecutionIndex;

	private RelayCommand _cancelScriptCmd;
	private RelayCommand _cancelConcurrentCmd;
	private RelayCommand _cancelWhenCmd;
	private RelayCommand<string> _createScriptCmd;
	private RelayCommand<string> _deleteScriptCmd;
	private RelayCommand _executeScriptCmd;
	private RelayCommand _loadScriptCmd;
	private RelayCommand _openApiCmd;
	private RelayCommand _refreshListCmd;
	private RelayCommand _saveScriptCmd;
	private RelayCommand<bool> _setEditorEnabledCmd;
	private RelayCommand<bool> _setExecuteOnStartCmd;
	private RelayCommand _openScriptWindowCmd;
	private string _loadedScriptText;
	/// <summary>
	/// Lines of the script being loaded, kept until the camera says it is loaded.
	/// </summary>
	private readonly System.Collections.Generic.List<string> _loadingLines = new System.Collections.Generic.List<string>();

	public bool ExecuteOnStart
	{
		get => _executeOnStart;
		set => Set(ref _executeOnStart, value);
	}

	public string ExecuteOnStartScript
	{
		get => _executeOnStartScript;
		set
		{
			// Recomputed only on a real change and only when a filename parses from the start
			// script; if parsing fails, SelectedIsExecuteOnStart keeps its old value.
			if(Set(ref _executeOnStartScript, value))
				if(ExecuteOnStartScript.TryParseFilename(out var f))
				SelectedIsExecuteOnStart = SelectedScript == f;
		}
	}

	public RelayCommand CancelScriptCmd =>
		_cancelScriptCmd ??=
			new RelayCommand(CancelScript, CanCancelScript);

	public RelayCommand CancelConcurrentCmd =>
		_cancelConcurrentCmd ??=
			new RelayCommand(CancelConcurrent);

	public RelayCommand CancelWhenCmd =>
		_cancelWhenCmd ??=
			new RelayCommand(CancelWhen);

	public RelayCommand<string> CreateScriptCmd =>
		_createScriptCmd ??=
			new RelayCommand<string>(NewFile);

	public RelayCommand<string> DeleteScriptCmd =>
		_deleteScriptCmd ??=
			new RelayCommand<string>(DeleteFile, CanDeleteFile);

	public RelayCommand ExecuteScriptCmd =>
		_executeScriptCmd ??=
			new RelayCommand(ExecuteScript, CanExecuteScript);

	public ObservableCollection<string> ExecutingScriptLines => _executingScriptLines;

	public bool IsConcurrent
	{
		get => _isConcurrent;
		set => Set(ref _isConcurrent, value);
	}

	public bool IsEditable
	{
		get => _IsEditable;
		set => Set(ref _IsEditable, value);
	}

	public bool IsPoweringDown
	{
		get => _IsPoweringDown;
		set => Set(ref _IsPoweringDown, value);
	}

	public bool IsRebooting
	{
		get => _IsRebooting;
		set => Set(ref _IsRebooting, value);
	}

	public bool IsScriptRunning
	{
		get => _IsScriptRunning;
		set => Set(ref _IsScriptRunning, value);
	}
	public string LoadedScriptText
	{
		get => _loadedScriptText;
		set
		{
			if(_loadedScriptText == value) return;

			Set(ref _loadedScriptText, value);
		}
	}

	public RelayCommand LoadScriptCmd =>
		_loadScriptCmd ??=
			new RelayCommand(LoadScript, CanLoadScript);

	public RelayCommand OpenApiCmd =>
		_openApiCmd ??= new RelayCommand(ApiSearch.ShowApiSearch);

	public RelayCommand OpenScriptWindowCmd =>
		_openScriptWindowCmd ??= new RelayCommand(OpenScriptWindow);

	public RelayCommand RefreshListCmd =>
		_refreshListCmd ??=
			new RelayCommand(ResetScriptList);

	public RelayCommand SaveScriptCmd =>
		_saveScriptCmd ??=
			new RelayCommand(SaveScript);

	public string Script
	{
		get => _script;
		set => Set(ref _script, value);
	}

	public int ScriptExecutionIndex
	{
		get => _scriptExecutionIndex;
		set => Set(ref _scriptExecutionIndex, value);
	}


	public ObservableCollection<object> Scripts => _scripts;

	public bool SelectedIsExecuteOnStart
	{
		get => _selectedIsExecuteOnStart;
		set => Set(ref _selectedIsExecuteOnStart, value);
	}

	public string SelectedScript
	{
		get => _selectedScript;
		set
		{
			// Same recomputation as in ExecuteOnStartScript, so a change on either side updates
			// the flag.
			if(Set(ref _selectedScript, value))
				if(ExecuteOnStartScript.TryParseFilename(out var f))
				SelectedIsExecuteOnStart = SelectedScript == f;
		}
	}

	public RelayCommand<bool> SetEditorEnabledCmd =>
		_setEditorEnabledCmd ??=
			new RelayCommand<bool>(ToggleEditable);

	public RelayCommand<bool> SetExecuteOnStartCmd =>
		_setExecuteOnStartCmd ??=
			new RelayCommand<bool>(SetExecuteOnStart);

	public int WhenConditionCount
	{
		get => _whenConditionCount;
		set => Set(ref _whenConditionCount, value);
	}

	private async Task SendExecuteScriptCommandAsync()
	{
		// While a script runs, a new run is sent only after the camera sends "notify:Script
		// Ended". If that message never arrives, the run is never sent.
		if(IsScriptRunning)
			await WaitForScriptEndAsync();

		// Set before sending; a change from false raises PropertyChanged, which starts the poll
		// loop.
		IsScriptRunning = true;

		// Example: SelectedScript "demo" sends scripting run "demo".
		await _communicator.SendAsync(@$"scripting run ""{SelectedScript}""");
	}

	private Task PollUntilScriptEndAsync()
	{
		// The returned task is the outer ContinueWith task, which completes once the async lambda
		// reaches its first await that does not finish at once; the lambda's later steps go on
		// after that.
		var t = System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(2));
		return t.ContinueWith(async _ =>
		{
			// if script is running
			if(IsScriptRunning)
			{
				// if the currently shown script is not current, reload it
				if(Script.TryParseFilename(out var f))
				{
					// A different name raises PropertyChanged, which loads that script; the same
					// name raises nothing.
					SelectedScript = f;
				}

				await ResetReceiveHandlerAsync();
			}

			await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(2));

			// The script list is requested on every poll, whether or not a script is running.
			ResetScriptList();
		});
	}

	private void HandleConnect()
	{
		// Writes the field, not the property, so no PropertyChanged is raised; a running poll loop
		// stops at its next check of IsScriptRunning.
		_IsScriptRunning = false;

		ResetScriptList();
	}
	
	private Task WaitForScriptEndAsync()
	{
		// TrySetResult is used because more "Script Ended" messages can arrive before the handler
		// is removed; later results are ignored instead of throwing. The message is split on every
		// colon and only its first two parts are compared.
		var tcs = new TaskCompletionSource<bool>();

		// create receive handler function
		EventHandler<string> handler = (_, data) =>
		{
			// parse event data
			var args = data.Split(':');

			// if script ended set the tcs result
			if(args.Length > 1 && args[0] == @"notify" && args[1] == @"Script Ended")
			{
				// set tcs result
				tcs.TrySetResult(true);
			}
		};

		// attach receive handler
		_scriptWindow.IsShowScriptDetails = true;
		// Attached before returning so the end message is caught from now on; the two
		// continuations below detach it and hide the details once the task completes.
		_communicator.DataReceived += handler;

		// execute async wait and then remove handler when done
		var t = tcs.Task;
		t.ContinueWith(_ => _communicator.DataReceived -= handler);
		t.ContinueWith(_ => _scriptWindow.IsShowScriptDetails = false);
		// There is no timeout: the task stays pending until the end message arrives.
		return t;
	}

	private Task WaitForLoadScriptAsync(string scriptName)
	{
		var tcs = new TaskCompletionSource<bool>();

		// create receive handler function
		EventHandler<string> loaded = (_, data) =>
		{
			// parse event data
			var args = data.Split(':');

			// if script loaded set the tcs result
			if(args.Length > 1 && args[0] == @"notify" && args[1] == @"Script Loaded")
			{
				// set tcs result
				tcs.TrySetResult(true);
			}
		};

		// attach receive handler
		_communicator.DataReceived += loaded;

		// Sent after the handler is attached so a quick "Script Loaded" reply is not missed; the
		// send itself is not awaited.
		_communicator.SendAsync(@$"scripting load ""{scriptName}""");

		var t = tcs.Task;
		t.ContinueWith(_ => _communicator.DataReceived -= loaded);
		return t;
	}

	private void LoadScript() => LoadScriptAsync();

	private async Task LoadScriptAsync()
	{
		ScriptLoading?.Invoke(this, true);

		// LoadedScriptText is read after this wait; the string ReceiveHandler builds it from the
		// collected lines on the same "Script Loaded" message. With no "script:" lines it is
		// empty, and the split below yields one empty entry.
		await WaitForLoadScriptAsync(SelectedScript);

		_dispatchers.Invoke(ExecutingScriptLines.Clear);

		var parameters = LoadedScriptText.Split('\n');

		for(int i = 0; i < parameters.Length; i++)
		{
			var line = parameters[i];
			// line is declared inside the loop, so each dispatched add captures its own value
			// rather than a shared index.
			_dispatchers.Invoke(() => ExecutingScriptLines.Add(line));
		}
	}

	/// <summary>
	/// Asks for confirmation and saves the script
	/// </summary>
	private async void SaveScript()
	{
		// The save request carries only the script name, and IsEditable is turned off before it is
		// sent.
		var dialog = System.Windows.MessageBox.Show("Save Script?", "", MessageBoxButton.YesNo);
		if(dialog == MessageBoxResult.No) return;

		IsEditable = false;

		await _communicator.SendAsync(@$"scripting save ""{SelectedScript}""");
	}

	private void ToggleEditable(bool value) => IsEditable = value;
	
	private void NewFile(string filename) => SendScriptAction(ScriptAction.New, filename);
	private void DeleteFile(string filename) => SendScriptAction(ScriptAction.Delete, filename);
	private void ExecuteScript() => SendExecuteScriptCommandAsync();
	private void CancelScript() => SendScriptAction(ScriptAction.Stop);
	private void CancelWhen() => SendScriptAction(ScriptAction.Cancelwhen);
	private void CancelConcurrent() => SendScriptAction(ScriptAction.Cancelconcurrent);

	/// <summary>
	/// Run, New and Delete quote a name, falling back to SelectedScript when none is given, so
	/// NewFile("demo") sends scripting new "demo". Other actions send the enum name, so Stop
	/// becomes "scripting Stop" and Cancelwhen becomes "scripting Cancelwhen".
	/// </summary>
	private void SendScriptAction(ScriptAction action, string scriptName = null)
	{
		switch(action)
		{
			case ScriptAction.Run: _communicator.SendAsync(@$"scripting run ""{scriptName ?? SelectedScript}"""); break;
			case ScriptAction.New: _communicator.SendAsync(@$"scripting new ""{scriptName ?? SelectedScript}"""); break;
			case ScriptAction.Delete: _communicator.SendAsync(@$"scripting delete ""{scriptName ?? SelectedScript}"""); break;
			default:  _communicator.SendAsync(@$"scripting {action}"); break;
		}
	}

	private void ResetScriptList() => _communicator.SendAsync("scripting available-scripts");
	
	private void SetExecuteOnStart(bool v)
	{
		string payload;

		// Unchecked sends no start script. Else a found label takes priority; next comes a
		// filename parsed from Script; otherwise the stored start script name is used.
		var label = Script.MatchLabel("");

		if(!v)
			payload = "ExecuteScript:";

		else if(label != null)
			payload = "ExecuteScript:" + ExecuteOnStartScript + ":" + label;

		else if(Script.TryParseFilename(out var filename))
			payload = "ExecuteScript:" + filename;

		else
			payload = "ExecuteScript:" + ExecuteOnStartScript;

		// Example: with ExecuteOnStartScript "boot" and a label "main", the payload is
		// "ExecuteScript:boot:main"; unchecked, it is just "ExecuteScript:". Unlike the other
		// requests, it is sent wrapped in CommunicationData.
		var c = new CommunicationData(payload);
		_communicator.SendAsync(c);
	}

	private async Task ResetReceiveHandlerAsync()
	{
		const string Payload = @"sys:sf.get-script-text";

		// The reply is read as JSON with the values under Event.EventData: state, executed and
		// text.
		var data = await _communicator.RequestResponseAsync(Payload);

		var index = data.AsJsonObject()["Event"].AsJsonObject()["EventData"].AsJsonObject()["state"];

		await Task.Delay(TimeSpan.FromMilliseconds(100));

		IsRebooting = (bool) index;

		await Task.Delay(TimeSpan.FromMilliseconds(100));

		IsPoweringDown = (bool) data.AsJsonObject()["Event"].AsJsonObject()["EventData"].AsJsonObject()["state"];
		
		await Task.Delay(TimeSpan.FromMilliseconds(100));
		
		ScriptExecutionIndex = (int) data.AsJsonObject()["Event"].AsJsonObject()["EventData"].AsJsonObject()["executed"];
		
		await Task.Delay(TimeSpan.FromMilliseconds(100));

		// Setting Script gives the next poll fresh text from which to parse the running script's
		// filename.
		Script = (string) data.AsJsonObject()["Event"].AsJsonObject()["EventData"].AsJsonObject()["text"];
	}

	private bool CanCancelScript() => IsScriptRunning;
	private bool CanDeleteFile(string file) => false;
	private bool CanExecuteScript() => true;
	private bool CanLoadScript() => true;
	private void OpenScriptWindow() => _scriptWindow.Show();

	private void ReceiveHandler(object sender, bool isConnected)
	{
		if(isConnected)
			HandleConnect();
	}

	/// <summary>
	/// Camera replies: "available-scripts:a,b" lists the scripts, "script:text" is a line of the
	/// script being loaded, "notify:Script Loaded" and "notify:Script Ended" end a load or a run.
	/// </summary>
	private void ReceiveHandler(object sender, string data)
	{
		// Split only on the first colon, so a line such as "script:wait:100" keeps "wait:100"
		// whole; a message without a colon is ignored.
		var args = data.Split(new[] { ':' }, 2);
		if(args.Length < 2) return;

		switch(args[0])
		{
			case @"available-scripts":
				// Example: "available-scripts:a, b,,c" yields a, b and c after trimming; the list
				// is replaced on the dispatcher.
				var names = args[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				_dispatchers.Invoke(() =>
				{
					Scripts.Clear();
					foreach(var name in names)
						Scripts.Add(name.Trim());
				});
				break;
			case @"script":
				// Locked together with the join below, so a line is never added while the text is
				// being built.
				lock(_loadingLines) _loadingLines.Add(args[1]);
				break;
			case @"notify" when args[1] == @"Script Loaded":
				lock(_loadingLines)
				{
					// Example: lines "a" and "b" give "a\nb"; the list is then emptied for the
					// next load.
					LoadedScriptText = string.Join("\n", _loadingLines);
					_loadingLines.Clear();
				}
				ScriptLoaded?.Invoke(this, EventArgs.Empty);
				break;
			case @"notify" when args[1] == @"Script Ended":
				// Clearing the flag stops the poll loop at its next check.
				IsScriptRunning = false;
				ScriptEnded?.Invoke(this, EventArgs.Empty);
				break;
		}
	}

	/// <summary>
	/// A newly selected script is loaded; while a script runs, its state is polled until it ends.
	/// </summary>
	private async void ReceiveHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		switch(e.PropertyName)
		{
			// Null or empty names are not loaded; LoadScript does not wait, so this case returns
			// at once.
			case nameof(SelectedScript) when !string.IsNullOrEmpty(SelectedScript):
				LoadScript();
				break;
			case nameof(IsScriptRunning):
				// Set raises PropertyChanged only on a change, so each false-to-true change starts
				// one loop, which ends when IsScriptRunning reads false at its check.
				while(IsScriptRunning)
					await PollUntilScriptEndAsync();
				break;
		}
	}
}
