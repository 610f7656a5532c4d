using SoldeNia.Core.Desktop.Models;
using SoldeNiaTools.Extras.Messaging.Interfaces;
using SoldeNiaTools.Extras.Settings;
using SoldeNiaTools.Interfaces;
using SoldeNiaTools.Settings.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

/// <summary>
/// Dive Log settings.
/// Holds settings about dive log recording and the tags loaded for the log
/// </summary>
public sealed class DiveLogSettings : SavableObject
{
	private readonly IDialogService dialogService;
	private readonly IHelpService helpService;

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="jsonSettings"> settings service handler </param>
	/// <param name="settingName"> settings json file name </param>
	/// <param name="helper"> help service</param>
	/// <param name="dialog"> message dialog service</param>
	/// <param name="dispatcher">dispatcher interface </param>
	/// <param name="defFName"> default logging (data storage) file name </param>
	/// <param name="defFPath"> default logging (data storage) file path </param>
	/// <param name="tagsLoader">Dictionary list of tag names and descriptions</param>
	/// <param name="senderIdAUV">CVS ids to match in the data sender id field for AUV log files</param>
	/// <param name="object_restart">Indicates if the object should restart upon a save</param>
	/// <param name="fileFilter">file dialog filter of the dive log files</param>
	public DiveLogSettings(ISettingsService jsonSettings, string settingName, IHelpService helper, IDialogService dialog, IDispatcher dispatcher, string defFName = "${hh}${mm}${ss}",
		string defFPath = "", ILoader<Dictionary<string, string>, string>? tagsLoader = null, string senderIdAUV = "", bool object_restart = true,
		string fileFilter = "SoldeNia Dive Log files (*.sdl) | *.sdl") :
		base(jsonSettings, settingName, dispatcher, false)
	{
		helpService = helper;
		dialogService = dialog;

		DefaultFileName = defFName;

		if (tagsLoader != null)
		{
			// The loader is asked for the fixed tags file, and each returned key becomes a tag
			// name. The description is rebuilt from the value into the form "reference tag>".
			foreach (var tag in tagsLoader.Load(SoldeNiaRayfinControl.Properties.DF.DIVE_LOG_TAGS_FILE_NAME))
			{
				// The first pattern takes the text after "<Reference=" up to " Description". The
				// second captures the Id between " Id = " and "; Reference=". A value with no
				// match yields an empty string rather than throwing, so such a tag still gets
				// added.
				var s = Regex.Match(tag.Value, @"(?<=<Reference=).+(?= Description)").Groups[0].Value +
					" " + SoldeNia.Core.Desktop.Models.Tags.GetTag(Regex.Match(tag.Value, @"(?: Id = )+(.*)(?=; Reference=)").Groups[1].Value) + ">";
				// Tags are added in the order the loader's dictionary enumerates them.
				Tags.Add(new Tags(tag.Key, s));
			}
		}
	}

	/// <summary>
	/// The default log file name (base)
	/// </summary>
	public string DefaultFileName { get; }

	/// <summary>
	/// Collection of tags loaded from the dive log tags file
	/// </summary>
	public ObservableCollection<Tags> Tags { get;} = new ObservableCollection<Tags>();
}
