/*
 * Drives the boss-rush display and its music. Each frame it reads a progress text file from the
 * user-given folder, updates the matching BossState entries, then sorts and positions one
 * GameStateHolder row per state. Finished splits are appended to a records file, and a full run
 * faster than the stored best overwrites the best-run file. Both file names are prefixed by the
 * current selected-games and options keys, so each combination keeps its own records. Music comes
 * from mp3 files under a local music folder, grouped into bundles; playback is started, paused,
 * faded or swapped according to flags parsed from the same progress file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class StateTracker : AGABehaviour
{
	/// <summary>
	/// Set in Awake, so other objects can read totals through it from their Update.
	/// </summary>
	public static StateTracker instance;

	/// <summary>
	/// Holds every known boss. Rows, totals and file lookups all iterate this list, and a line in
	/// any file is matched to an entry by its gameId/zoneId/actId prefix.
	/// </summary>
	public List<BossState> bossStates;
	
	public Transform gameStateHolderPrefab;
	
	/// <summary>
	/// The folder holding the progress file. It is restored from PlayerPrefs in Start and saved
	/// whenever the OnGUI text field changes.
	/// </summary>
	public string sourceFilePath = "";
	
    /// <summary>
    /// Vertical spacing between rows in local units; the scroll bounds in Update use it too.
    /// </summary>
    public float lineHeight = 1f;
	
	public List<GameStateHolder> stateHolders = new List<GameStateHolder>();
	
	/// <summary>
	/// This is only a base name: GetBestOverallSplitsPath prepends the keys, so keys 3_5 and abc
	/// give 3_5-abc-overallSplits.txt.
	/// </summary>
	public string bestOverallSplitsPath = "overallSplits.txt";
	
	public string allSplitsRecordsPath = "allSplitsRecords.txt";
	
	public bool hidePath;
	
	/// <summary>
	/// True while LoadAllMusic runs; music playback and the bundle panel wait until it clears.
	/// </summary>
	public bool isLoadingMusic;
	/// <summary>
	/// Index into musicBundles; SelectMusicBundleAtIndex wraps it by modulo when reading.
	/// </summary>
	public int selectedMusicBundle;
	public List<MusicBundleListing> musicBundles = new List<MusicBundleListing>();
	public AudioClipListing endingClip;
	public List<AudioClipListing> audioClips = new List<AudioClipListing>();
	public float musicVolume = 1;
	
	/// <summary>
	/// The last parsed music line. CompareMusicOutputState sets shouldFadeOut and shouldBumpTrack,
	/// and UpdateMusic clears them after acting.
	/// </summary>
	public MusicOutputState musicOutputState;
	public SoundHolder activeMusicHolder;
	/// <summary>
	/// consecutiveSkippedFrames counts the frames in which updateCheckNumber stayed equal to this
	/// value; at 60 or more, music pauses.
	/// </summary>
	public int lastCheckNum = 0;
	public int consecutiveSkippedFrames = 0;
	/// <summary>
	/// Raw text after the $$ and ?? markers. Changing either one reloads saved splits, because the
	/// keys select the record files.
	/// </summary>
	public string optionsKey = "";
	public string selectedGamesKey = "";
	public List<int> selectedGames = new List<int>();
	
	/// <summary>
	/// When true, Update ignores the progress file and fakes progress while Space is held.
	/// </summary>
	public bool DEVELOPER_TEST = false;
	
	private void Awake()
	{
		instance = this;
	}
	
	void Start()
    {
		// Stored values override the inspector defaults, which serve only as fallbacks.
		musicVolume = PlayerPrefs.GetFloat("musicVolume", musicVolume);
		sourceFilePath = PlayerPrefs.GetString("sourceFilePath", sourceFilePath);
		
		// This runs before any progress file is read, so the record paths use the keys' starting
		// values; CheckSourceData reloads once they change.
		RefreshSavedData();
		
        GenerateStateHolders();
		// Not awaited: the async void call hands control back at its first clip load, so early
		// frames run with isLoadingMusic true.
		LoadAllMusic();
    }
	
	private void RefreshSavedData()
	{
		GetBestSplits();
		GetSplitsFromBestRun();
		RefreshIncludedGames();
	}
	
	/// <summary>
	/// Clears every flag first, so games dropped from selectedGames become excluded; a state whose
	/// id is not listed stays excluded.
	/// </summary>
	private void RefreshIncludedGames()
	{
		foreach(BossState state in bossStates)
		{
			state.isIncluded = false;
		}
		
		foreach(BossState state in bossStates)
		{
			if (selectedGames.Contains(state.gameId))
			{
				state.isIncluded = true;
			}
		}
	}
	
	/// <summary>
	/// Returns the first bundle with this name, or a new listing that is not yet in musicBundles.
	/// LoadAllMusic clears the list beforehand, so there it always gets a new listing.
	/// </summary>
	public MusicBundleListing GetMusicBundle(string folderName)
	{
		foreach(MusicBundleListing listing in musicBundles)
		{
			if (listing.name == folderName)
			{
				return listing;
			}
		}
		
		return new MusicBundleListing{ name=folderName};
	}
	
	/// <summary>
	/// Rebuilds all bundles from disk: one named root folder for mp3 files directly inside music,
	/// and one per subfolder. Clips are loaded one at a time.
	/// </summary>
	public async void LoadAllMusic()
	{
		isLoadingMusic = true;
		musicBundles.Clear();
		audioClips.Clear();
		// The ending listing is reset in place. GetClipForCurrentGame checks its name length to
		// decide whether an ending clip exists.
		endingClip.name = "";
		endingClip.clip = null;
		
		// Creates the folder when it is absent, so GetFiles below finds nothing rather than
		// failing on a first run; the path is relative to the working directory.
		Directory.CreateDirectory("music");
		DirectoryInfo dir = new DirectoryInfo("music");
		
		MusicBundleListing rootListing = GetMusicBundle("root folder");
		FileInfo[] rootFiles = dir.GetFiles("*.mp3");
		
		foreach(FileInfo file in rootFiles)
		{
			AudioClipListing listing = new AudioClipListing();
			listing.name = file.Name;
			listing.path = file.FullName;
			
			AudioClip clip = await LoadAudioClip(listing.path);
			
			listing.clip = clip;
			
			// Compares the text before the first dot, ignoring case: both victory.mp3 and
			// Victory.final.mp3 become the ending clip instead of a track.
			if (file.Name.Split(new string[] {"."}, StringSplitOptions.None)[0].ToLower() == "victory")
			{
				rootListing.endingClip = listing;
			}
			else
			{
				Debug.Log("adding root clip: " + listing.name);
				rootListing.AddClip(listing);
			}
		}
		
		if (rootListing.TrackCount() > 0)
		{
			musicBundles.Add(rootListing);
		}
		
		string[] allSubDirs = Directory.GetDirectories("music");
		
		foreach(string subDir in allSubDirs)
		{
			Debug.Log("checking subdirectory " + subDir);
			
			// The bundle is named by the path GetDirectories returns, which starts with the music
			// folder name.
			MusicBundleListing musicBundle = GetMusicBundle(subDir);
			
			dir = new DirectoryInfo(subDir);
			
			FileInfo[] files = dir.GetFiles("*.mp3");
			
			foreach(FileInfo file in files)
			{
				AudioClipListing listing = new AudioClipListing();
				listing.name = file.Name;
				listing.path = file.FullName;
				
				AudioClip clip = await LoadAudioClip(listing.path);
				
				listing.clip = clip;
				
				if (file.Name.Split(new string[] {"."}, StringSplitOptions.None)[0].ToLower() == "victory")
				{
					musicBundle.endingClip = listing;
				}
				else
				{
					Debug.Log("adding clip for " + subDir + ": " + listing.name);
					musicBundle.AddClip(listing);
				}
			}
			
			if (musicBundle.TrackCount() > 0)
			{
				musicBundles.Add(musicBundle);
			}
		}
		
		// The selection resets to the first bundle after every reload.
		if (musicBundles.Count > 0)
		{
			SelectMusicBundleAtIndex(0);
		}
		
		isLoadingMusic = false;
	}
	
	/// <summary>
	/// The tracker shares the bundle's clip list rather than copying it. The modulo wraps large
	/// indices, but at least one bundle must exist.
	/// </summary>
	public void SelectMusicBundleAtIndex(int index)
	{
		selectedMusicBundle = index;
		
		MusicBundleListing bundle = musicBundles[index % musicBundles.Count];
		audioClips = bundle.audioClips;
		endingClip = bundle.endingClip;
	}
	
	/// <summary>
	/// Loads an mp3 through UnityWebRequest and polls every 5 ms until the request is done. On a
	/// request error or an exception it logs and returns null, so the listing keeps a null clip.
	/// </summary>
	private async Task<AudioClip> LoadAudioClip(string path)
	{
		AudioClip clip = null;
		using (var uwr = UnityWebRequestMultimedia.GetAudioClip(path, AudioType.MPEG))
		{
			uwr.SendWebRequest();
			
			try 
			{
				while(!uwr.isDone)
				{
					await Task.Delay(5);
				}
				
				if (uwr.isNetworkError || uwr.isHttpError) Debug.Log(uwr.error ?? "");
				else clip = DownloadHandlerAudioClip.GetContent(uwr);
			}
			catch(Exception ex)
			{
				Debug.Log(ex.Message + ", " + ex.StackTrace);
			}
		}

		return clip;
	}
	
	/// <summary>
	/// Total live time across every state, whatever its inclusion.
	/// </summary>
	public int GetTotalElapsedFrames()
	{
		int frames = 0;
		
		foreach(BossState state in bossStates)
		{
			frames += state.elapsedFrames;
		}
		
		return frames;
	}
	
    // Update is called once per frame
    void Update()
    {	
		// Test mode, for each frame Space is held: the first started, unfinished state is
		// completed with 5*60*60 frames (five minutes at 60 per second). After it, the next state
		// with no time is started at 5 frames.
		if (DEVELOPER_TEST)
		{
			if (Input.GetKey(KeyCode.Space))
			{
				bool replacedOne = false;
				bool foundCompletedState = false;
				foreach(BossState state in bossStates)
				{
					if (replacedOne)
					{
						if (state.elapsedFrames == 0)
						{
							state.elapsedFrames = 5;
							break;
						}
					}
					else if (state.elapsedFrames > 0 && !state.isComplete)
					{
						state.isComplete = true;
						state.elapsedFrames = 5*60*60;
						replacedOne = true;
						foundCompletedState = true;
					}
				}
				
				// If no state had started, the first unfinished state is simply marked complete
				// without any time.
				if (!foundCompletedState)
				{
					foreach(BossState state in bossStates)
					{
						if(!state.isComplete)
						{
							state.isComplete = true;
							break;
						}
					}
				}
			}
		}
		else
		{
			CheckSourceData();
		}
		
		// Rows are bucketed so that completed ones come first, then running ones, then included
		// ones not yet started. Excluded rows are hidden and are not positioned.
		List<GameStateHolder> completedStateHolders = new List<GameStateHolder>();
		List<GameStateHolder> activeStateHolders = new List<GameStateHolder>();
		List<GameStateHolder> upNextStateHolders = new List<GameStateHolder>();
		List<GameStateHolder> excludedStateHolders = new List<GameStateHolder>();
		
		foreach(GameStateHolder holder in stateHolders)
		{
			// The checks run in this order, so a complete or started state still shows even when
			// its game is not included.
			if (holder.bossState.isComplete)
			{
				completedStateHolders.Add(holder);
			}
			else if (holder.bossState.elapsedFrames > 0)
			{
				activeStateHolders.Add(holder);
			}
			else if (!holder.bossState.isIncluded)
			{
				excludedStateHolders.Add(holder);
			}
			else
			{
				upNextStateHolders.Add(holder);
			}
		}
		
		// Completed rows keep the order in which they finished, and running rows the order in
		// which they started.
		completedStateHolders.Sort((GameStateHolder a, GameStateHolder b) => a.bossState.completedIndex.CompareTo(b.bossState.completedIndex));
		activeStateHolders.Sort((GameStateHolder a, GameStateHolder b) => a.bossState.spawnedIndex.CompareTo(b.bossState.spawnedIndex));
		
		List<GameStateHolder> finalList = new List<GameStateHolder>();
		
		foreach (GameStateHolder holder in completedStateHolders)
		{
			holder.gameObject.SetActive(true);
			finalList.Add(holder);
		}
		
		foreach (GameStateHolder holder in activeStateHolders)
		{
			holder.gameObject.SetActive(true);
			finalList.Add(holder);
		}
		
		foreach (GameStateHolder holder in upNextStateHolders)
		{
			holder.gameObject.SetActive(true);
			finalList.Add(holder);
		}
		
		foreach (GameStateHolder holder in excludedStateHolders)
		{
			holder.gameObject.SetActive(false);
		}
		
		// Row i sits i line heights below this object's origin, so row 0 is at the top.
		for (int i=0;i<finalList.Count;i++)
		{
			finalList[i].GetTransform().localPosition = new Vector3(0, -i*lineHeight, 0);
		}
		
		// Lifts the list by the completed rows so the first running row lands at y 0. For example,
		// 3 completed rows with lineHeight 1 and scale 1 give top 3, and row 3 sits at 3 - 3 = 0.
		float top = completedStateHolders.Count * lineHeight * GetTransform().localScale.y;
		float height = finalList.Count * lineHeight * GetTransform().localScale.y;
		
		GetTransform().localPosition = new Vector3(0, top, 0);
		
		// With lineHeight 1, minTop is 4.5 and minBottom -3.0. A top below 4.5 is raised to 4.5.
		// Otherwise, a bottom above -3.0 is moved down so it sits exactly at -3.0. The top rule is
		// checked first.
		float minTop = 5 - (lineHeight * 0.5f);
		float minBottom = -3.5f + (lineHeight * 0.5f);
		float currentTop = GetTransform().localPosition.y;
		float currentBottom = currentTop - height;
		
		if (currentTop < minTop)
		{
			GetTransform().localPosition = new Vector3(0, minTop, 0);
		}
		else if (currentBottom > minBottom)
		{
			GetTransform().localPosition = new Vector3(0, minBottom + height, 0);
		}
		
		// Resets the stall counter whenever the parsed check number differs from last frame's.
		int newCheckNum = musicOutputState.updateCheckNumber;
		if (newCheckNum != lastCheckNum)
		{
			lastCheckNum = newCheckNum;
			consecutiveSkippedFrames = 0;
		}
		else
		{
			consecutiveSkippedFrames++;
		}
		
		// Music runs only while the check number keeps changing, loading has finished and the
		// progress file asks for external music.
		if (consecutiveSkippedFrames < 60 && !isLoadingMusic && musicOutputState.shouldUseExternalMusic)
		{
			if (activeMusicHolder != null)
			{
				//never stop music, just pause it so we can resume it
				if (!activeMusicHolder._audioSource.isPlaying)
				{
					activeMusicHolder._audioSource.Play();
				}
				
				activeMusicHolder._audioSource.volume = musicVolume;
			}
			else
			{
				// SpawnMusicHolder leaves the reference null when no clip is available, so it is
				// retried the next frame.
				SpawnMusicHolder();
			}
			
			UpdateMusic();
		}
		else if (activeMusicHolder != null && activeMusicHolder._audioSource.isPlaying)
		{
			activeMusicHolder._audioSource.Pause();
		}
		
		if (Input.GetKeyDown(KeyCode.F5))
		{
			hidePath = !hidePath;
		}
    }
	
	/// <summary>
	/// Chooses what to play: the ending clip once the rush is complete and one is loaded; otherwise
	/// the focused state's stored clip; otherwise a new random pick. The pick is stored on that
	/// state, so the state keeps the same track later.
	/// </summary>
	private AudioClipListing GetClipForCurrentGame()
	{
		if (musicOutputState.rushIsComplete && endingClip.name.Length > 0)
		{
			return endingClip;
		}
		else 
		{
			BossState state = GetFocusedState();
			
			if (state != null)
			{
				//we need to do this because using audioClip directly in the object will
				//be detected as null by unity because the object no longer actually points to a file
				if (state.audioClip.name.Length > 0)
				{
					return state.audioClip;
				}
				else
				{
					//new selection process
					string debugText = "";
					
					// Starts from every track of the selected bundle.
					List<AudioClipListing> candidateClips = audioClips;
					debugText += "candidateClips: " + candidateClips.Count + "\n";
					
					//first eligibility check: return clips not currently being used
					List<AudioClipListing> inactiveClips = GetInactiveAudioClips(candidateClips);
					debugText += "inactiveClips: " + inactiveClips.Count + "\n";
					
					if (inactiveClips.Count > 0) 
					{
						// Falls back to the full list when every track is already assigned to some
						// state.
						candidateClips = inactiveClips;
					}
					
					debugText += "candidateClips: " + candidateClips.Count + "\n";
					
					// Keeps those assigned to the fewest states; if three clips have counts 0, 1
					// and 0, the first and third remain.
					List<AudioClipListing> leastUsedClips = GetLeastUsedAudioClips(candidateClips);
							
					if (leastUsedClips.Count > 0) 
					{
						candidateClips = leastUsedClips;
					}
					
					debugText += "least used clips: " + candidateClips.Count + "\n";
					Debug.Log(debugText);
					
					if (candidateClips.Count == 0)
					{
						return null;
					}
					
					// The int overload of Random.Range excludes the upper bound, so the index runs
					// from 0 to Count-1.
					AudioClipListing selectedClip = candidateClips[UnityEngine.Random.Range(0, candidateClips.Count)];
					state.audioClip = selectedClip;
					
					return state.audioClip;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Gathers the clip of every state that has a named clip, then keeps the source entries that
	/// are not among them.
	/// </summary>
	public List<AudioClipListing> GetInactiveAudioClips(List<AudioClipListing> sourceList)
	{
		List<AudioClipListing> activeClips = new List<AudioClipListing>();
		
		foreach(BossState state in bossStates)
		{
			if (state.audioClip.name.Length > 0)
			{
				activeClips.Add(state.audioClip);
			}
		}
		
		List<AudioClipListing> inactiveClips = new List<AudioClipListing>();
		
		foreach(AudioClipListing possibleClip in sourceList)
		{
			if (!activeClips.Contains(possibleClip))
			{
				inactiveClips.Add(possibleClip);
			}
		}
		
		return inactiveClips;
	}
	
	/// <summary>
	/// Counts how many states hold each clip and keeps every clip tied at the minimum; the high
	/// starting value lets the first clip set the minimum. Counts 2, 1, 1, 0 go [a], then [b], then
	/// [b,c], then [d].
	/// </summary>
	public List<AudioClipListing> GetLeastUsedAudioClips(List<AudioClipListing> sourceList)
	{
		List<AudioClipListing> leastUsedClips = new List<AudioClipListing>();
		int shortestCount = 10000;
		
		foreach(AudioClipListing possibleClip in sourceList)
		{
			int thisCount = 0;
			foreach(BossState state in bossStates)
			{
				if (state.audioClip == possibleClip)
				{
					thisCount++;
				}
			}
			
			if (thisCount < shortestCount)
			{
				shortestCount = thisCount;
				leastUsedClips.Clear();
			}
			
			if (thisCount == shortestCount)
			{
				leastUsedClips.Add(possibleClip);
			}
		}
		
		Debug.Log("GetLeastUsedAudioClips: " + leastUsedClips.Count + " at count " + shortestCount);
		
		return leastUsedClips;
	}
	
	/// <summary>
	/// Applies the one-shot flags and then clears them, so each death or track change acts only
	/// once.
	/// </summary>
	private void UpdateMusic()
	{
		if (musicOutputState.shouldUseExternalMusic)
		{
			if (activeMusicHolder != null)
			{
				if (musicOutputState.shouldFadeOut)
				{
					// A death fades the current track over two seconds and destroys its object
					// after the same delay.
					activeMusicHolder.FadeOut(2);
					Destroy(activeMusicHolder.gameObject, 2);
				}
				
				// A track bump destroys the current holder at once and spawns one for the current
				// focus or ending clip.
				if (musicOutputState.shouldBumpTrack)
				{
					Destroy(activeMusicHolder.gameObject);
				}
			}
			
			if (musicOutputState.shouldBumpTrack)
			{
				SpawnMusicHolder();
			}
		}
		else if (activeMusicHolder != null)
		{
			activeMusicHolder.FadeOut(0.5f);
			Destroy(activeMusicHolder.gameObject, 0.5f);
			activeMusicHolder = null;
		}
		
		musicOutputState.shouldFadeOut = false;
		musicOutputState.shouldBumpTrack = false;
	}
	
	/// <summary>
	/// Plays the chosen clip through SoundManager and keeps the returned holder; with no clip, the
	/// reference stays as it was.
	/// </summary>
	private void SpawnMusicHolder()
	{
		AudioClipListing clip = GetClipForCurrentGame();
		
		if (clip != null)
		{
			activeMusicHolder = SoundManager.instance.PlaySound(clip.clip, 1, 1, false, true);
		}
	}
	
	/// <summary>
	/// Draws the path field at the bottom and, once music has loaded, the volume slider, one row
	/// per bundle and a reload button; hidePath skips all of it.
	/// </summary>
	private void OnGUI() 
	{
		if (hidePath) return;
		
		GUI.Label(new Rect(0, Screen.height - 40, Screen.width, 20), "Paste the path to your _magicbox folder below [Press F5 to hide this]");
		
		string newFilePath = GUI.TextField(new Rect(0, Screen.height - 20, Screen.width, 20), sourceFilePath);
		
		// Saves on every edit that changes the text; CheckSourceData reads the new folder on the
		// next frame.
		if (newFilePath != sourceFilePath)
		{
			sourceFilePath = newFilePath;
			PlayerPrefs.SetString("sourceFilePath", sourceFilePath);
		}
		
		if (isLoadingMusic)
		{
			GUI.Label(new Rect(0, 0, 200, 20), "Loading music");
		}
		else
		{
			float oldVolume = musicVolume;
			musicVolume = GUI.HorizontalSlider(new Rect(5, 5, Screen.width - 200 - 10, 20), musicVolume, 0, 1);
			int percent = Mathf.RoundToInt(musicVolume * 100);
			GUI.Label(new Rect(Screen.width - 200, 0, 200, 20), "Music Volume: " + percent + "%");
			
			// Saves only when the slider moved; Update applies musicVolume to the playing source
			// every frame.
			if (musicVolume != oldVolume)
			{
				PlayerPrefs.SetFloat("musicVolume", musicVolume);
			}
			
			
			
			int buttonHeight = 40;
			int buttonTextHeight = 30;
			
			int bottomLine = 40;
			// Bundle rows stack down from y 40, one every 40 pixels. The selected bundle is drawn
			// as a label, and the others as buttons that switch to it.
			for (int i=0;i<musicBundles.Count;i++)
			{
				
				string buttonLabel = musicBundles[i].name.Replace("music/", "");
				
				if (i == selectedMusicBundle)
				{
					GUI.Label(new Rect(0, bottomLine + buttonHeight * i, Screen.width * 0.25f, buttonTextHeight), "SELECTED: " + buttonLabel);
				}
				else
				{
					if (GUI.Button(new Rect(0, bottomLine + buttonHeight * i, Screen.width * 0.25f, buttonTextHeight), buttonLabel))
					{
						SelectMusicBundleAtIndex(i);
					}
				}
			}
			
			// Reloading sets isLoadingMusic, which replaces this panel with the loading label
			// until it finishes.
			if (GUI.Button(new Rect(Screen.width * 0.5f, bottomLine, Screen.width * 0.25f, buttonTextHeight), "Reload music"))
			{
				LoadAllMusic();
			}
			
			
		}
	}
	
	/// <summary>
	/// Returns the first focused, unfinished state in bossStates order, or null when there is none.
	/// </summary>
	private BossState GetFocusedState()
	{
		foreach(BossState state in bossStates)
		{
			if (state.isFocused && !state.isComplete)
			{
				return state;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Parses the progress file line by line. A line starting $$ sets the options key; ?? sets
	/// underscore-separated game ids; !! carries five slash-separated music fields. Any other line
	/// is gameId/zoneId/actId followed by focus, completion and frames in fields 3 to 5. An
	/// exception, such as a non-numeric field, ends this frame's parsing and skips the reset below.
	/// </summary>
	private void CheckSourceData()
	{
		try
		{
			// Joined with a backslash, so D:\box gives D:\box\__bossRushProgress.txt.
			string fileName = sourceFilePath + "\\" + "__bossRushProgress.txt";
			if (File.Exists(fileName))
			{
				List<BossState> allSeenStates = new List<BossState>();
				
				string[] newLines = File.ReadAllLines(fileName);

				foreach(string inputLine in newLines)
				{
					if (inputLine.Trim().StartsWith("$$"))
					{
						string oldKey = optionsKey;
						
						optionsKey = inputLine.Trim().Substring(2);
						
						if (oldKey != optionsKey)
						{
							RefreshSavedData();
						}
					}
					else if (inputLine.Trim().StartsWith("??"))
					{
						string oldKey = selectedGamesKey;
						
						selectedGamesKey = inputLine.Trim().Substring(2);
						
						// For example, ??1_4_7 gives selectedGames 1, 4 and 7; empty pieces from
						// doubled underscores are dropped.
						string[] gameIdArray = selectedGamesKey.Split(new string[] {"_"}, StringSplitOptions.RemoveEmptyEntries);

						selectedGames.Clear();
						foreach(string gameId in gameIdArray)
						{
							selectedGames.Add(int.Parse(gameId));
						}
						
						// selectedGames is rebuilt on every read, but saved data reloads only when
						// the key text changes.
						if (oldKey != selectedGamesKey)
						{
							RefreshSavedData();
						}
					}
					else if (inputLine.Trim().StartsWith("!!"))
					{
						//parse music output
						string[] segmentArray = inputLine.Trim().Substring(2).Split(new string[] {"/"}, StringSplitOptions.None);
						
						// For example, !!1/130/2/57/0 reads as external music on, loadState 130, 2
						// deaths, check number 57 and rush not complete.
						if (segmentArray.Length >= 5)
						{
							MusicOutputState newState = new MusicOutputState();
							newState.shouldUseExternalMusic = segmentArray[0] == "1";
							newState.loadState = int.Parse(segmentArray[1]);
							newState.deathCount = int.Parse(segmentArray[2]);
							newState.updateCheckNumber = int.Parse(segmentArray[3]);
							newState.rushIsComplete = segmentArray[4] == "1";
							
							CompareMusicOutputState(newState);
						}
					}
					else
					{
						// The state is found by prefix; fields are read only when there are at
						// least six non-empty segments, and lines with unknown ids are ignored.
						BossState state = BossStateFromString(inputLine.Trim());
						
						string[] segmentArray = inputLine.Trim().Split(new string[] {"/"}, StringSplitOptions.RemoveEmptyEntries);
						
						if (segmentArray.Length >= 6 && state != null)
						{
							//don't reset these every update
							bool previouslyComplete = state.isComplete;
							
							state.isFocused = segmentArray[3] == "1";
							state.isComplete = segmentArray[4] == "1";
							state.elapsedFrames = int.Parse(segmentArray[5]);
							
							//do we need to save the spawned index?
							if (state.elapsedFrames > 0 && !state.hasBegun)
							{
								// spawnedIndex is the count of states that had already begun, so
								// the first state to start gets 0.
								state.spawnedIndex = ActiveStatesCount();
								state.hasBegun = true;
								
								// The first start while nothing is complete reloads the records,
								// as at the beginning of a new run.
								if (CompletedStatesCount() == 0)
								{
									RefreshSavedData();
								}
							}
							
							//save splits
							if (state.isComplete && !previouslyComplete)
							{
								// isComplete was already set above, so the count includes this
								// state and the first finisher gets 1.
								state.completedIndex = CompletedStatesCount();
								SaveSplit(state);
								
								//check if this puts us into a new PB
								if (CompletedStatesCount() == IncludedBossStates().Count)
								{
									CheckForBeatenRecord();
								}
							}
							
							allSeenStates.Add(state);
						}
					}
				}
				
				//reset all missing states
				foreach(BossState state in bossStates)
				{
					if (!allSeenStates.Contains(state))
					{
						state.elapsedFrames = 0;
						state.isComplete = false;
						state.isFocused = false;
						state.hasBegun = false;
					}
				}
			}
		}
		catch
		{
			
		}
	}
	
	public List<BossState> IncludedBossStates()
	{
		List<BossState> includedStates = new List<BossState>();
		
		foreach(BossState state in bossStates)
		{
			if (state.isIncluded)
			{
				includedStates.Add(state);
			}
		}
		
		return includedStates;
	}
	
	//every time a run finishes with a time faster than the previous best a new set of records is created
	private string GetBestOverallSplitsPath() 
	{
		// Putting the keys in the name gives each game selection and option set its own file in
		// the working directory.
		return selectedGamesKey + "-" + optionsKey + "-" + bestOverallSplitsPath;
	}
	
	//every time a boss is completed, the time is saved to the records file
	private string GetAllSplitsRecordsPath() 
	{
		return selectedGamesKey + "-" + optionsKey + "-" + allSplitsRecordsPath;
	}
	
	/// <summary>
	/// Overwrites the best-run file with every state's current time, one gameId/zoneId/actId/frames
	/// line each, which GetSplitsFromBestRun reads back.
	/// </summary>
	private void SaveElapsedAsRecord()
	{
		if (!File.Exists(GetBestOverallSplitsPath()))
		{
			File.CreateText(GetBestOverallSplitsPath()).Dispose();
		}
		
		string newFile = "";
		
		foreach(BossState state in bossStates)
		{
			if (newFile.Length > 0)
			{
				newFile += "\n";
			}
			
			newFile += state.gameId + "/" + state.zoneId + "/" + state.actId + "/" + state.elapsedFrames;
		}
		
		File.WriteAllText(GetBestOverallSplitsPath(), newFile);
	}
	
	private void CheckForBeatenRecord()
	{
		int totalFrames = GetTotalElapsedFrames();
		int bestFrames = GetBestElapsedFrames();
		
		// A best of zero means no run is stored, so the first finished run always becomes the
		// record.
		if (bestFrames > totalFrames || bestFrames == 0)
		{
			SaveElapsedAsRecord();
		}
	}
	
	/// <summary>
	/// Sums the per-state times loaded from the best-run file; the result is zero when none were
	/// loaded.
	/// </summary>
	public int GetBestElapsedFrames()
	{
		int frames = 0;
		
		foreach(BossState state in bossStates)
		{
			frames += state.framesInBestRun;
		}
		
		return frames;
	}
	
	/// <summary>
	/// Creates one row per state in list order; each holder gets its state and name text here and
	/// reads the rest each frame.
	/// </summary>
	private void GenerateStateHolders()
	{
		foreach(BossState state in bossStates)
		{
			GameStateHolder holder = InstantiateChild(gameStateHolderPrefab, null).GetComponent<GameStateHolder>();
			
			stateHolders.Add(holder);
			
			holder.bossState = state;
			holder.levelNameMesh.text = state.name;
		}
	}
	
	public BossState BossStateFromString(string stateDef)
	{
		foreach(BossState  state in bossStates)
		{
			string stateString = state.gameId + "/" + state.zoneId + "/" + state.actId + "/";
			
			if (stateDef.StartsWith(stateString))
			{
				return state;
			}
		}

		return null;
	}
	
	//how many states are in progress or have been completed
	private int ActiveStatesCount()
	{
		int count = 0;
		
		foreach(BossState state in bossStates)
		{
			if (state.hasBegun)
			{
				count++;
			}
		}
		
		return count;
	}
	
	private int CompletedStatesCount()
	{
		int count = 0;
		
		foreach(BossState state in bossStates)
		{
			if (state.isComplete)
			{
				count++;
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Appends one line per finished boss and never rewrites old ones. The leading newline leaves
	/// an empty first line, which readers pass over because it matches no state.
	/// </summary>
	public void SaveSplit(BossState bossState)
	{
		if (!File.Exists(GetAllSplitsRecordsPath()))
		{
			File.CreateText(GetAllSplitsRecordsPath()).Dispose();
		}
		
		File.AppendAllText(GetAllSplitsRecordsPath(), "\n" + bossState.gameId + "/" + bossState.zoneId + "/" + bossState.actId + "/" + bossState.elapsedFrames);
	}
	
	/// <summary>
	/// Each state's best is the smallest time found for it across all appended lines; zero means
	/// none was found.
	/// </summary>
	public void GetBestSplits()
	{
		bool recordsFileExists = true;
		
		if (!File.Exists(GetAllSplitsRecordsPath()))
		{
			File.CreateText(GetAllSplitsRecordsPath()).Dispose();
			recordsFileExists = false;
		}

		foreach(BossState state in bossStates)
		{
			state.bestFrames = 0;
		}

		if (recordsFileExists)
		{
			foreach(string dataLine in File.ReadLines(GetAllSplitsRecordsPath()))
			{
				BossState state = BossStateFromString(dataLine);
				
				string[] segmentArray = dataLine.Split(new string[] {"/"}, StringSplitOptions.RemoveEmptyEntries);
				
				if (segmentArray.Length >= 4 && state != null)
				{
					int elapsed = int.Parse(segmentArray[3]);

					if (state.bestFrames == 0 || elapsed < state.bestFrames)
					{
						state.bestFrames = elapsed;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Copies the best run's times into framesInBestRun. A state that is not listed keeps zero, and
	/// a later duplicate line wins.
	/// </summary>
	public void GetSplitsFromBestRun()
	{
		bool bestSplitsFileExists = true;
		
		if (!File.Exists(GetBestOverallSplitsPath()))
		{
			File.CreateText(GetBestOverallSplitsPath()).Dispose();
			bestSplitsFileExists = false;
		}
		
		foreach (BossState state in bossStates)
		{
			state.framesInBestRun = 0;
		}
		
		if (bestSplitsFileExists)
		{
			foreach(string dataLine in File.ReadLines(GetBestOverallSplitsPath()))
			{
				BossState state = BossStateFromString(dataLine);
				
				string[] segmentArray = dataLine.Split(new string[] {"/"}, StringSplitOptions.RemoveEmptyEntries);
				
				if (segmentArray.Length >= 4 && state != null)
				{
					int elapsed = int.Parse(segmentArray[3]);

					state.framesInBestRun = elapsed;
				}
			}
		}
	}
	
	/// <summary>
	/// Positive means behind. It sums live minus best-run frames over completed states: 3700
	/// against 3600 plus 1800 against 1850 gives +50.
	/// </summary>
	public int GetFramesBehind()
	{
		int totalBehindRecord = 0;
		
		foreach(BossState state in bossStates)
		{
			if (state.isComplete)
			{
				totalBehindRecord += state.elapsedFrames;
				totalBehindRecord -= state.framesInBestRun;
			}
		}
		
		return totalBehindRecord;
	}
	
	/// <summary>
	/// Formats GetFramesBehind by size using the AppConstants thresholds. Below the first it shows
	/// only a signed 0.0, below the second one decimal, and beyond that whole seconds, switching to
	/// minutes and seconds past the third.
	/// </summary>
	public string GetDifferenceWithRecord()
	{
		if (GetBestElapsedFrames() == 0 || CompletedStatesCount() == 0)
		{
			return "---";
		}
		
		int frames = GetFramesBehind();
		float seconds = frames / 60f;
		
		if (Mathf.Abs(seconds) < AppConstants.MAX_SECONDS_BEHIND_ACT_TO_HIDE)
		{
			if (seconds < 0) return "-0.0";
			else return "+0.0";
		}
		else if (Mathf.Abs(seconds) < AppConstants.MAX_SECONDS_BEHIND_ACT_TO_SHOW_TENTH)
		{
			string output = string.Format("{0:0.#}", seconds);
			
			// Pads whole values to a single decimal: 120 frames gives 2, then 2., then +2., and
			// padding to four characters yields +2.0.
			if (!output.Contains(".")) output = output + ".";
			if (frames >= 0) output = "+" + output;
			
			output = output.PadRight("-1.0".Length, '0');
			
			return output.Trim(new char[] { '.' });
		}
		else
		{
			// Whole seconds are rounded. Past the minutes threshold, the absolute value is
			// formatted and the minus sign is added back.
			string output = Mathf.RoundToInt(seconds).ToString();
			
			if (Mathf.Abs(seconds) > AppConstants.MAX_SECONDS_BEHIND_ACT_TO_SHOW_SECONDS)
			{
				output = MathExtra.TimeInMinutesAndSeconds(Mathf.Abs(seconds));
				if (frames < 0) output = "-" + output;
			}
			
			if (frames >= 0) output = "+" + output;
			
			return output;
		}
	}
	
	/// <summary>
	/// Sets one-shot flags by comparing with the previous line. A higher death count requests a
	/// fade; a change of loadState to 128 or more, or any change of rushIsComplete, requests a
	/// track bump. After that, all fields are copied over.
	/// </summary>
	public void CompareMusicOutputState(MusicOutputState newState)
	{
		if(musicOutputState.deathCount < newState.deathCount)
		{
			musicOutputState.shouldFadeOut = true;
		}
		
		if(musicOutputState.loadState != newState.loadState)
		{
			if (newState.loadState >= 128)
			{
				musicOutputState.shouldBumpTrack = true;
			}
		}

		if(musicOutputState.rushIsComplete != newState.rushIsComplete)
		{
			musicOutputState.shouldBumpTrack = true;
		}

		musicOutputState.shouldUseExternalMusic = newState.shouldUseExternalMusic;
		musicOutputState.loadState = newState.loadState;
		musicOutputState.deathCount = newState.deathCount;
		musicOutputState.updateCheckNumber = newState.updateCheckNumber;
		musicOutputState.rushIsComplete = newState.rushIsComplete;
	}
}
