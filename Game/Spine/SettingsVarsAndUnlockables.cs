/*
 * Builds configuration objects from string-keyed dictionaries by matching public fields tagged
 * with Setting, and tracks game statistics exposed as public static int fields or properties
 * tagged with VarAttribute. VarManager finds those statistics by reflection and wraps each in a
 * Var backed by a VarStore row. VarStore loads all rows from one encrypted player pref holding a
 * semicolon-separated CSV with per-day history for the last seven days, and can serialize them
 * back. Unlockable and UnlockableRequirement are loaded through SettingsBase and read Var totals
 * to decide what is unlocked, while UnlockScreen, UnlockItem and UnlockImage page through the
 * items and persist the choice. ShowVar prints a Var statistic, Sfx keeps a shared mute flag, and
 * FastAction keeps an ordered, duplicate-free callback list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Spine
{
	

/// <summary>
/// Base for objects filled from a parsed dictionary: subclasses declare public fields tagged with
/// Setting and pass the source dictionary to this constructor, which assigns matching entries by
/// reflection.
/// </summary>
[System.Serializable]
public class SettingsBase
{
    /// <summary>
    /// Holds only the string-valued entries of the source, keyed as in the source; it is handed to
    /// BackBone.Parse for every string field.
    /// </summary>
    public Dictionary<string, string> dictionary = new Dictionary<string, string>();

    public SettingsBase() { }

    /// <summary>
    /// Values arrive boxed as the parser produced them: the int and float branches unbox with exact
    /// casts, so whole numbers must be boxed long and fractional numbers boxed double, or
    /// InvalidCastException is thrown.
    /// </summary>
    public SettingsBase(Dictionary<string, object> source)
	{
		// The string entries are copied before any field is set, so every string field's parse
		// call sees the full set rather than just the entries read so far.
		foreach (var item in source)
            if (item.Value is string)
                dictionary.Add(item.Key, (string)item.Value);

		// GetFields without flags returns only public instance fields, subclass fields included; a
		// public field without Setting, like Unlockable.id, is skipped.
		var fields = this.GetType().GetFields();
		for (int i = 0; i < fields.Length; i++)
		{
			var atts = fields[i].GetCustomAttributes(true);
			for (int j = 0; j < atts.Length; j++)
			{
				if (atts[j] is Setting)
				{
					var setting = (Setting)atts[j];
					// A null name can only come from passing null to a constructor; such a field
					// keeps its default.
					if (setting.name == null)
						continue;

					object value = null;
					string settingName = setting.name;

					// The backup key is tried only when the primary key is absent; if neither key
					// exists, the field keeps its initializer value.
					if (!source.ContainsKey(settingName) && setting.backupName != null)
                        settingName = setting.backupName;

					if (source.TryGetValue(settingName, out value))
					{
						if (fields[i].FieldType == typeof(string))
						{
							fields[i].SetValue(this, BackBone.Parse((string)value, dictionary));
						}
						else if (fields[i].FieldType.IsArray)
						{
							var elementType = fields[i].FieldType.GetElementType();
							// Arrays must arrive as List<object>. String arrays keep each element
							// as is; other element types are built with a constructor of that type
							// that accepts the element.
							var list = (List<object>)value;
							var array = Array.CreateInstance(elementType, list.Count);
							for (int k = 0; k < array.Length; k++)
							{
								object arrayValue;
								if (elementType == typeof(string))
									arrayValue = list[k];
								else
									arrayValue = Activator.CreateInstance(elementType, list[k]);
								array.SetValue(arrayValue, k);
							}
							fields[i].SetValue(this, array);
						}
						else if (fields[i].FieldType == typeof(int))
						{
							// Unboxes the long and then truncates it to 32 bits, so in an
							// unchecked context a value beyond int range wraps around.
							fields[i].SetValue(this, (int)(long)value);
						}
						else if (fields[i].FieldType == typeof(float))
						{
							fields[i].SetValue(this, (float)(double)value);
						}
						else
						{
							// Other types, such as bool, are assigned unchanged, so the boxed
							// value must already match the field type or SetValue throws
							// ArgumentException.
							fields[i].SetValue(this, value);
						}
					}
				}
			}
		}
    }
}

/// <summary>
/// Marks a field for SettingsBase: name is the source key and backupName an optional fallback key.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class Setting : Attribute
{
	public string name;
	public string backupName;
	
	public Setting(string name)
	{
		this.name = name;
	}
	
	/// <summary>
	/// With platform true the key gets the prefix "android-", so the field reads a
	/// platform-specific entry; for example, "speed" becomes "android-speed".
	/// </summary>
	public Setting(string name, bool platform)
	{
		if (platform)
			this.name = "android-" + name;
		else
			this.name = name;
	}
}

/// <summary>
/// Every live Sfx registers in the static list, so a change to the shared muted flag reaches all of
/// them at once.
/// </summary>
public class Sfx : BaseClass
{
    public static List<Sfx> list = new List<Sfx>();

	public static bool muted
    {
        get
        {
			// _muted stays null until the first read or write, so the stored pref is read at most
			// once and later reads use the cache.
			if (_muted == null)
				_muted = EncryptedPlayerPrefs.GetInt("sfx_muted", 0) == 1;
			
			return (bool)_muted;
        }
        set
		{
            // The pref is written before the cache and the live instances are updated; instances
            // created later pick the value up in Awake.
            EncryptedPlayerPrefs.SetInt("sfx_muted", value ? 1 : 0);
			_muted = value;
			for (int i = 0; i < list.Count; i++)
				list[i].ac.mute = value;
        }
    }
	static bool? _muted;

    void Awake()
	{
		list.Add(this);
		ac.mute = muted;
	}
	
	/// <summary>
	/// Removing the instance on destroy keeps the muted setter from reaching destroyed instances.
	/// </summary>
	void OnDestroy()
	{
		list.Remove(this);
	}

	/// <summary>
	/// Bound as a button action; the parameter is unused and each call flips the flag.
	/// </summary>
	[Button.ActionAttribute]
	public static void ToggleSound(Button button, string parameter)
	{
		muted = !muted;
	}
}

/// <summary>
/// Writes one statistic of the Var named by var, chosen by mode, into txt and/or tmp with prefix in
/// front. It shows the value at once, or counts up from zero when lerp is set.
/// </summary>
public class ShowVar : BaseClass
{
	public enum Mode
	{
		CURRENT, LAST, PREV, HIGHEST, TOTAL, AVERAGE,
        HIGHEST_TODAY, TOTAL_TODAY, AVERAGE_TODAY,
        HIGHEST_7DAYS, TOTAL_7DAYS, AVERAGE_7DAYS
	}
	
	public string prefix;
	public string var;
    public bool lerp;
	public bool decimals;
	public Mode mode;
	
	float value, displayed;

	void OnEnable()
	{
		// Before VarManager.Initialize has run nothing is written and the text keeps whatever it
		// had; once initialized, a var name missing from lookup throws KeyNotFoundException.
		if (!VarManager.initialized)
			return;

        var varInstance = VarManager.lookup[var];

		switch (mode)
		{
			case Mode.CURRENT:
				value = varInstance.currentValue;
				break;
			case Mode.LAST:
				value = varInstance.lastValue;
				break;
			case Mode.PREV:
				value = varInstance.prevValue;
				break;
			case Mode.HIGHEST:
				value = varInstance.highestValue;
				break;
			case Mode.TOTAL:
				value = varInstance.totalValue;
				break;
			case Mode.AVERAGE:
				// Averages are floored to two decimals: 3.456 becomes 345.6, floors to 345, and
				// divides back to 3.45.
				value = Mathf.Floor(varInstance.averageValue * 100f) / 100f;
				break;
            case Mode.HIGHEST_TODAY:
                value = varInstance.highestValueToday;
                break;
            case Mode.TOTAL_TODAY:
                value = varInstance.totalValueToday;
                break;
            case Mode.AVERAGE_TODAY:
                value = Mathf.Floor(varInstance.averageValueToday * 100f) / 100f;
                break;
            case Mode.HIGHEST_7DAYS:
                value = varInstance.highestValue7Days;
                break;
            case Mode.TOTAL_7DAYS:
                value = varInstance.totalValue7Days;
                break;
            case Mode.AVERAGE_7DAYS:
                value = Mathf.Floor(varInstance.averageValue7Days * 100f) / 100f;
                break;
        }

		// With lerp the text starts at prefix plus 0 and Update animates displayed toward value;
		// value is not floored here, because Update rounds when printing.
		if (lerp)
		{
			displayed = 0;
            if (txt != null)
                txt.text = prefix + 0;
            if (tmp != null)
                tmp.text = prefix + 0;
		}
		else
		{
			// Without decimals the value is floored, so 7.9 shows as 7.
			if (!decimals)
				value = Mathf.Floor(value);
            if (txt != null)
                txt.text = prefix + value;
            if (tmp != null)
                tmp.text = prefix + value;
		}
	}
	
	void Update()
	{
		if (lerp)
			if (decimals && displayed != value || !decimals && Mathf.Floor(displayed) != Mathf.Floor(value))
			{
                // Each frame closes a fraction deltaTime*10 of the remaining gap; with a deltaTime
                // of 1/60 that is one sixth, so animating from 0 toward 100 shows 17 after one
                // frame.
                displayed = Mathf.Lerp(displayed, value, BackBone.deltaTime * 10);
                string text = prefix + (decimals ? displayed : Mathf.Round(displayed));
                if (txt != null)
                    txt.text = text;
                if (tmp != null)
                    tmp.text = text;
			}
	}
}

[Serializable]
public class Tween
{
    [Serializable]
    public class TweenItem
	{
		public enum SelectMode { NONE, SOURCE_TO_DEST, CURRENT_TO_DEST, SOURCE_TO_CURRENT, DEST_TO_SOURCE }

		public BaseClass target;
		
		public SelectMode colorMode;
		public ColorFollower.ColorInfo sourceColor;
		public ColorFollower.ColorInfo destinationColor;
		
		public SelectMode scaleMode;
		public Vector2 sourceScale;
		public Vector2 destinationScale;
	}
	
	public float delay;
	public TweenItem[] items;
	public float length = 1;
	
	public void Start()
	{
        
	}
	
	public void Update()
	{

	}
}

[Serializable]
public class TweenSequence
{
	public List<Tween> sequence;
	int index;

	[HideInInspector]
	public bool started;

    public void Start()
	{
		started = true;
	}
	
	public void Update()
	{
		if (started)
		{

		}
	}
}

/// <summary>
/// Shows one image of an unlockable item: imageId indexes the item's images array, whose entries
/// are used as Resources paths.
/// </summary>
public class UnlockImage : BaseClass
{
	public int imageId;
	public string type;
	public bool switchOnEnable;
	
	public void OnEnable()
	{
		// With switchOnEnable the sprite follows the selected item of the Unlockable registered
		// under type, and it is read again each time the object is enabled.
		if (switchOnEnable)
		{
			sc.sprite = Resources.Load<Sprite>(Unlockable.lookup[type].current.images[imageId]);
		}
	}
	
	/// <summary>
	/// Used by UnlockItem to show a given item regardless of the current selection.
	/// </summary>
	public void Show(UnlockableItem item)
	{
		sc.sprite = Resources.Load<Sprite>(item.images[imageId]);
	}
}

/// <summary>
/// One page in the unlock screen: Init sets its look from the item's unlocked state, and Select and
/// Deselect toggle the optional activeWhenSelected marker.
/// </summary>
public class UnlockItem : BaseClass
{
	public UnlockableItem item;
	public BaseClass text;
	public BaseClass lockSprite;
	public Button button;
	public string requirement;
	public UnlockImage[] images;
	public BaseClass activeWhenSelected;
	public BaseClass activeWhenUnlocked;

    public void Init(UnlockableItem itm)
	{
		item = itm;

		if (itm.unlocked)
		{
            // Unlocked items show their translated name, hide the lock, and fill every image slot
            // with this item's pictures.
            text.tmp.text = Translations.instance.translations[itm.name];
			lockSprite.gc.SetActive(false);
			for (int i = 0; i < images.Length; i++)
			{
				images[i].Show(itm);
				images[i].gc.SetActive(true);
			}
			activeWhenUnlocked.gc.SetActive(true);
		}
		else
		{
			// Locked items show the x_missions translation with its [a] placeholder replaced by
			// the first requirement's number; this needs at least one requirement, and only the
			// first is shown.
			text.tmp.text = Translations.instance.translations["x_missions"].Replace("[a]", itm.requirements[0].requirement.ToString());
			lockSprite.gc.SetActive(true);
			for (int i = 0; i < images.Length; i++)
				images[i].gc.SetActive(false);
            activeWhenUnlocked.gc.SetActive(false);
        }

		// Init always leaves the item deselected; UnlockScreen.Show selects the current page
		// afterwards.
		if (activeWhenSelected != null)
            activeWhenSelected.gc.SetActive(false);
	}

	public void Select()
	{
		if (activeWhenSelected != null)
			activeWhenSelected.gc.SetActive(true);
	}

	public void Deselect()
	{
		if (activeWhenSelected != null)
			activeWhenSelected.gc.SetActive(false);
	}
}

/// <summary>
/// Lays out one item for each entry of the Unlockable named type, side by side in container. It
/// keeps unlockable.selected in step with the page being viewed and sets the confirm button's look
/// from that page's unlocked state.
/// </summary>
public class UnlockScreen : Screen
{
	public string type;
	public UnlockItem template;
	public PageScroller container;
	public UnlockItem[] items;
	public Button btn;
	public ColorFollower btnText;
    Unlockable unlockable;
    /// <summary>
    /// The selection at the time Show ran; Exit restores it, so leaving without confirming undoes
    /// the scrolling.
    /// </summary>
    int startIndex;

    public override void Show()
	{
		base.Show();

        unlockable = Unlockable.lookup[type];
        startIndex = unlockable.selected;


        Badge.Set("unlockable_" + type, 0);

        // Items from an earlier Show are destroyed before the array is rebuilt, so repeated shows
        // do not stack pages.
        if (items != null)
			for (int i = 0; i < items.Length; i++)
                Destroy(items[i].gc);

        var unlockables = unlockable.items;
        items = new UnlockItem[unlockables.Length];

		for (int i = 0; i < unlockables.Length; i++)
		{
			var item = Instantiate(template);
            // The first action of each copy gets a parameter naming Click with this item's index;
            // Click compares a parsed index against the current page.
            item.button.actions[0].parameter = "Click," + i;
			item.Init(unlockables[i]);
			item.tc.parent = container.tc;
			// Item i sits at x = pageSize * i in the container's local space.
			item.tc.localPosition = new Vector3(container.pageSize * i, 0, 0);
            item.gc.SetActive(true);
			items[i] = item;
        }
		
		// The template is hidden after cloning; the clones were activated one by one above, so
		// they stay visible.
		template.gc.SetActive(false);

        container.page = unlockable.selected;
        // Moving the container to -page * pageSize brings the selected item to the origin; for
        // example, page 2 with pageSize 5 gives position -10. The selection must be a valid index
        // or the items lookup below throws.
        container.position = -container.page * container.pageSize;
        container.tc.position = new Vector3(container.position, container.tc.position.y, container.tc.position.z);
		
        items[container.page].Select();
	}

    /// <summary>
    /// Only an unlocked page becomes the selection; a locked page leaves the selection as it is.
    /// </summary>
    void Select()
    {
        if (unlockable.items[container.page].unlocked)
            unlockable.selected = container.page;
    }

    /// <summary>
    /// Tapping the centered page confirms it when it is unlocked and goes back, and a locked
    /// centered page does nothing. Tapping another page stops scrolling and jumps to it.
    /// </summary>
    void Click(string index)
	{
		if (int.Parse(index) == container.page)
		{
			if (unlockable.items[container.page].unlocked)
			{
                Select();
				BackBone.instance.Back();
			}
		}
		else
		{
			container.scrolling = false;
			container.page = int.Parse(index);
		}
	}

	void Exit()
    {
        // Restoring startIndex goes through the setter, which writes the pref again only if that
        // item is unlocked.
        unlockable.selected = startIndex;
        BackBone.instance.Back();
	}

    void Update()
	{
		// Scrolling changes the page first. Here the old item is deselected, the selection moves
		// to the page, and the new item is selected. The setter saves only unlocked items, so a
		// locked page is held in memory until Exit or a later page replaces it.
		if (unlockable.selected != container.page)
		{
			items[unlockable.selected].Deselect();
            unlockable.selected = container.page;
			items[unlockable.selected].Select();
		}

		for (int i = 0; i < items.Length; i++)
		{
			// The item nearest the container's position grows to full scale and the rest shrink to
			// 0.7; position -9.6 with pageSize 5 gives 1.92, which rounds to page 2.
			items[i].tc.localScale = Vector3.Lerp(items[i].tc.localScale, Vector3.one * (i == Mathf.Round(container.position / -container.pageSize) ? 1 : 0.7f), BackBone.deltaTime * 10);
		}

        // On a locked page the button colors drop to 0.3 alpha and btn.cc2d is disabled; an
        // unlocked page restores alpha 1 and re-enables it.
        if (!items[container.page].item.unlocked)
        {
            btn.cf.color.alpha = 0.3f;
            btnText.color.alpha = 0.3f;
			btn.cf.colorOver.alpha = 0.3f;
            btn.cc2d.enabled = false;
        }
        else
        {
            btn.cf.color.alpha = 1f;
            btnText.color.alpha = 1f;
			btn.cf.colorOver.alpha = 1f;
            btn.cc2d.enabled = true;
        }
	}
}

/// <summary>
/// A named set of items loaded from settings; Initialize registers it in lookup by name and gives
/// it an id, which keys the saved selection.
/// </summary>
public class Unlockable : SettingsBase
{
	[Setting("name")]
	public string name;
	[Setting("items")]
	public UnlockableItem[] items;
	public int id;
	

	/// <summary>
	/// -1 means the selection has not been loaded yet; the first read fetches it from the pref for
	/// this id, defaulting to 0.
	/// </summary>
	int _selected = -1;
	public int selected
	{
		get
		{
			if (_selected == -1)
				_selected = EncryptedPlayerPrefs.GetInt("unlockable_selection_" + id, 0);
			return _selected;
		}
		set
        {
            // value must index items or this throws; only unlocked choices are saved, but the
            // in-memory selection changes either way.
            if (items[value].unlocked)
                EncryptedPlayerPrefs.SetInt("unlockable_selection_" + id, value);
			_selected = value;
		}
	}

    public UnlockableItem current
    {
        get
        {
            return items[selected];
        }
    }

    public static Dictionary<string, Unlockable> lookup = new Dictionary<string, Unlockable>();

    public Unlockable(Dictionary<string, object> source) : base(source) { }

    /// <summary>
    /// Calls Check on every item of every registered Unlockable.
    /// </summary>
    public static void CheckAll()
    {
        foreach (var item in lookup)
        {
            for (int i = 0; i < item.Value.items.Length; i++)
            {
                item.Value.items[i].Check();
            }
        }
    }

    /// <summary>
    /// Must run after the settings constructor has filled name and items. Dictionary.Add throws
    /// ArgumentException if an Unlockable with the same name is already registered. Each item then
    /// receives its index and this owner.
    /// </summary>
    public void Initialize(int id)
    {
		this.id = id;
        lookup.Add(name, this);
        for (int i = 0; i < items.Length; i++)
        {
            items[i].Initialize(i, this);
        }
    }
}

/// <summary>
/// One condition loaded from settings, which compares a number against requirement using the
/// operator in sign.
/// </summary>
public class UnlockableRequirement : SettingsBase
{
	[Setting("var")]
	public string type;
	[Setting("special")]
	public string special;
	[Setting("sign")]
	public string sign;
	[Setting("requirement")]
	public int requirement;
	[Setting("single_game")]
	public bool singleGame;
	[Setting("single_session")]
	public bool singleSession;

    public bool fullFilled
    {
        get
        {
            // The compared number is the Var's all-time total when special is empty, Mission.index
            // when special is "missions", and 0 for any other special.
            int value = 0;
            if (string.IsNullOrEmpty(special))
            {
                var v = VarManager.lookup[type];
                value = v.totalValue;
            }
            else if (special == "missions")
            {
                value = Mission.index;
            }

            // Only the five listed operators are understood, and any other sign makes the
            // requirement unfulfilled; for example, sign ">=" with requirement 10 and a total of
            // 12 yields true.
            if (sign == ">=")
                return value >= requirement;
            else if (sign == "==")
                return value == requirement;
            else if (sign == ">")
                return value > requirement;
            else if (sign == "<")
                return value < requirement;
            else if (sign == "<=")
                return value <= requirement;
            return false;
		}
	}

    public UnlockableRequirement(Dictionary<string, object> source) : base(source) { }
}

/// <summary>
/// Static registry of every VarAttribute-tagged public static field or property, keyed by the
/// attribute's name. Its bulk store and reset methods are split by the attribute's perGame flag.
/// </summary>
public class VarManager
{
	public static Dictionary<string, Var> lookup = new Dictionary<string, Var>();
	public static bool initialized;

	public static void Initialize()
	{
		// Repeat calls return at once, so the scan and the store load happen once per run.
		if (initialized)
			return;

		initialized = true;

        // Stores must be loaded before any Var is built, because Var.Init looks up its saved row
        // in VarStore.list.
        VarStore.Init();

        var thisAssembly = typeof(VarManager).Assembly;

        // Every type in the assembly is scanned, and a name used twice makes lookup.Add throw
        // ArgumentException.
        foreach (var type in thisAssembly.GetTypes())
		{
			foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
			{
				var atts = field.GetCustomAttributes(false);
				for (int i = 0; i < atts.Length; i++)
                {
                    var att = atts[i] as VarAttribute;
                    if (att != null)
						lookup.Add(att.name, new Var(att, field));
				}
			}
			foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
			{
				var atts = property.GetCustomAttributes(false);
				for (int i = 0; i < atts.Length; i++)
                {
                    var att = atts[i] as VarAttribute;
                    if (att != null)
						lookup.Add(att.name, new Var(att, property));
				}
			}
		}
    }

	/// <summary>
	/// Per-game vars record their value into history at game over; ResetPlay puts them back to
	/// their defaults.
	/// </summary>
	public static void StoreValuesGameOver()
	{
		foreach (var item in lookup)
		{
			var var = item.Value;
			
			if (var.attribute.perGame)
                var.Store();
        }
	}
	
	/// <summary>
	/// Vars that are not per-game are recorded here and reset by ResetResume, so the two pairs of
	/// methods never touch the same var.
	/// </summary>
	public static void StoreValuesPaused()
	{
		foreach (var item in lookup)
		{
			var var = item.Value;
			
			if (!var.attribute.perGame)
                var.Store();
        }
	}

	public static void ResetPlay()
	{
		foreach (var item in lookup)
		{
			var var = item.Value;
			
			if (var.attribute.perGame)
				var.currentValue = var.attribute.defaultValue;
		}
	}
	
	public static void ResetResume()
	{
		foreach (var item in lookup)
		{
			var var = item.Value;
			
			if (!var.attribute.perGame)
				var.currentValue = var.attribute.defaultValue;
		}
	}
}

/// <summary>
/// Marks a public static int field or property as a tracked statistic; the optional unit argument
/// is stored in format.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class VarAttribute : Attribute
{
	public static Dictionary<string, VarAttribute> variables = new Dictionary<string, VarAttribute>();
	public string name;
	public string description;
	public bool perGame;
	public int defaultValue;
	public string format;
	
	public VarAttribute(string name, string description, bool perGame = true, int defaultValue = 0, string unit = null)
	{
		this.name = name;
		this.description = description;
		this.perGame = perGame;
		this.defaultValue = defaultValue;
        this.format = unit;
	}
}

/// <summary>
/// Wraps one tracked static member: currentValue reads and writes it live, while last, prev, total,
/// count and highest mirror the VarStore row and are updated together by Store.
/// </summary>
public class Var
{
	public string name;
	public VarAttribute attribute;
	public FieldInfo field;
	public PropertyInfo property;
	internal VarStore store;

	public int divide;

	public int lastValue;
	public int prevValue;

	// Meta statistics
	public int totalValue;
	public int valueCount;

	// Highest value
	public int highestValue;

    public Var(VarAttribute a, FieldInfo field)
	{
		this.field = field;
		Init(a);
	}
	
	public Var(VarAttribute a, PropertyInfo property)
	{
		this.property = property;
		Init(a);
	}

	/// <summary>
	/// The member is static, so reflection uses a null target; a field wins over a property, and
	/// the unboxing cast needs the member to be an int.
	/// </summary>
	public int currentValue
	{
		get
		{
			if (field != null)
				return (int)field.GetValue(null);
			else if (property != null)
				return (int)property.GetValue(null, null);
			return 0;
		}
		set
		{
			if (field != null)
				field.SetValue(null, value);
			else if (property != null)
                property.SetValue(null, value, null);
		}
	}

	/// <summary>
	/// Mean of all stored values, or 0 when nothing has been stored; for example, a total of 30
	/// over 4 stores gives 7.5.
	/// </summary>
	public float averageValue
    {
        get
        {
            if (valueCount == 0)
                return 0;
            return (float)totalValue / (float)valueCount;
        }
    }

	public int highestValueToday
    {
        get
        {
            // Day keys are Year * 1000 + DayOfYear; DayOfYear never exceeds 366, so each calendar
            // day gets its own key, and a day with no entry counts as 0.
            int index = System.DateTime.Now.Year * 1000 + System.DateTime.Now.DayOfYear;
            if (!store.highestHistory.ContainsKey(index))
                return 0;
			return store.highestHistory[index];
        }
    }
	
	public int totalValueToday
    {
        get
        {
            int index = System.DateTime.Now.Year * 1000 + System.DateTime.Now.DayOfYear;
            if (!store.totalHistory.ContainsKey(index))
                return 0;
            return store.totalHistory[index];
        }
    }

    public int valueCountToday
    {
        get
        {
			int index = System.DateTime.Now.Year * 1000 + System.DateTime.Now.DayOfYear;
            if (!store.countHistory.ContainsKey(index))
                return 0;
            return store.countHistory[index];
        }
    }

    public float averageValueToday
	{
        get
        {
            if (valueCountToday == 0)
                return 0;
            return (float)totalValueToday / (float)valueCountToday;
        }
    }

    /// <summary>
    /// Walks today and the six days before it and keeps the largest daily highest; the result never
    /// drops below 0, since it starts there.
    /// </summary>
    public int highestValue7Days
    {
        get
        {
			int value = 0;
            for (int i = 0; i < 7; i++)
            {
				var day = System.DateTime.Now.AddDays(-i);
				int index = day.Year * 1000 + day.DayOfYear;

                if (store.highestHistory.ContainsKey(index))
                {
					int dayValue = store.highestHistory[index];
                    if (dayValue > value)
						value = dayValue;
				}
			}
			return value;
        }
    }

    /// <summary>
    /// Sums the daily totals over today and the previous six days; missing days add nothing.
    /// </summary>
    public int totalValue7Days
    {
        get
        {
            int value = 0;
            for (int i = 0; i < 7; i++)
            {
				var day = System.DateTime.Now.AddDays(-i);
				int index = day.Year * 1000 + day.DayOfYear;

                if (store.totalHistory.ContainsKey(index))
                    value += store.totalHistory[index];
			}
			return value;
        }
    }

    public int valueCount7Days
    {
        get
        {
            int value = 0;
			for (int i = 0; i < 7; i++)
			{
                var day = System.DateTime.Now.AddDays(-i);
                int index = day.Year * 1000 + day.DayOfYear;

                if (store.countHistory.ContainsKey(index))
                    value += store.countHistory[index];
			}
			return value;
        }
    }

    /// <summary>
    /// Divides the seven-day total by the seven-day count; for example, totals 10 and 20 over
    /// counts 2 and 3 give 30 / 5 = 6.
    /// </summary>
    public float averageValue7Days
    {
        get
        {
            if (valueCount7Days == 0)
                return 0;
            return (float)totalValue7Days / (float)valueCount7Days;
        }
    }

	void Init(VarAttribute a)
	{
		attribute = a;
        name = a.name;

        // A var with no saved row gets a fresh VarStore with zero values, and that store registers
        // itself in VarStore.list under this name.
        if (VarStore.list.ContainsKey(name))
            store = VarStore.list[name];
        else
            store = new VarStore(null, null, name);

        lastValue = store.last;
        prevValue = store.prev;
        totalValue = store.total;
        valueCount = store.count;
        highestValue = store.highest;
	}
	
	/// <summary>
	/// Records the live value once: with last 3 and current 5, prev becomes 3 and last becomes 5,
	/// total grows by 5, and count grows by 1.
	/// </summary>
	public void Store()
    {
        var value = currentValue;
        prevValue = lastValue;
        lastValue = value;
        
		totalValue += value;
		valueCount++;

        store.prev = prevValue;
        store.last = value;
        store.total = totalValue;
        store.count = valueCount;
        
		// Store never lowers highest; a smaller value leaves it unchanged.
		if (value > highestValue)
            store.highest = highestValue = value;

		int index = System.DateTime.Now.Year * 1000 + System.DateTime.Now.DayOfYear;
		// The today getters read the store before these writes, so they return the count and total
		// from before this call; writing the count first is fine because totalValueToday reads
		// only totalHistory.
		store.countHistory[index] = valueCountToday + 1;
		store.totalHistory[index] = totalValueToday + value;

        // highestValueToday is read before highestHistory is written, so today's highest is
        // replaced only by a larger value.
        if (value > highestValueToday)
            store.highestHistory[index] = value;
	}

	/// <summary>
	/// Deletes the older per-key prefs for one day, using the Year_DayOfYear suffix that Migrate
	/// reads rather than the numeric key used in the CSV.
	/// </summary>
	public void CleanseDay(System.DateTime date)
    {
        string index = date.Year + "_" + date.DayOfYear;
        EncryptedPlayerPrefs.DeleteKey("var_" + name + "_count_" + index);
        EncryptedPlayerPrefs.DeleteKey("var_" + name + "_total_" + index);
        EncryptedPlayerPrefs.DeleteKey("var_" + name + "_highest_" + index);
	}
}

/// <summary>
/// One CSV row of saved statistics for a var name, plus day-keyed history. Every instance registers
/// itself in the static list by type, and a later row with the same type replaces the earlier one.
/// </summary>
class VarStore
{
    public string type;
    public int last;
    public int prev;
    public int total;
    public int count;
    public int highest;

    public Dictionary<int, int> totalHistory = new Dictionary<int, int>();
    public Dictionary<int, int> countHistory = new Dictionary<int, int>();
    public Dictionary<int, int> highestHistory = new Dictionary<int, int>();

    /// <summary>
    /// With headers and data the row is parsed: columns 0 to 5 are type, last, prev, total, count
    /// and highest. An unparsable number leaves 0, because TryParse sets its output to 0 on
    /// failure.
    /// </summary>
    public VarStore(string[] headers, string[] data, string type = null)
    {
        this.type = type;

		if (headers != null && data != null)
        {
            this.type = data[0];

			int.TryParse(data[1], out last);
			int.TryParse(data[2], out prev);
			int.TryParse(data[3], out total);
			int.TryParse(data[4], out count);
			int.TryParse(data[5], out highest);

            // Only history columns whose header matches one of the last seven days are kept, so a
            // file saved days ago loses the days that have left the window. History cells use
            // int.Parse and throw FormatException on a non-number.
            for (int i = 0; i < 7; i++)
            {
				var day = System.DateTime.Now.AddDays(-i);
				int index = day.Year * 1000 + day.DayOfYear;

                for (int j = 6; j < headers.Length; j++)
                {
                    if (headers[j] == index + "_highest")
                        highestHistory[index] = int.Parse(data[j]);
                    else if (headers[j] == index + "_total")
                        totalHistory[index] = int.Parse(data[j]);
                    else if (headers[j] == index + "_count")
                        countHistory[index] = int.Parse(data[j]);
				}
			}
		}

        list[this.type] = this;
    }

    public static Dictionary<string, VarStore> list = new Dictionary<string, VarStore>();

    /// <summary>
    /// Reads the stored CSV, and when decryption yields an empty string, Migrate rebuilds it from
    /// the older per-key prefs. Row 0 is the header and each later row becomes a VarStore.
    /// </summary>
    public static void Init()
    {
		string csv = Encryption.Decrypt(PlayerPrefs.GetString("var_store", string.Empty));
        if (csv == string.Empty)
        {
            csv = Migrate();
        }

        var rows = csv.Split('\n');
        for (int i = 1; i < rows.Length; i++)
            new VarStore(rows[0].Split(';'), rows[i].Split(';'));
    }

    /// <summary>
    /// Serializes every registered Var's store as a header plus one row per var, in the layout the
    /// constructor reads. History columns are labelled with today's seven-day window, and missing
    /// days are written as 0.
    /// </summary>
    public static string GetCSV()
	{
		string csv = string.Empty;
		// Headers!
		csv += "type";
		csv += ";last";
		csv += ";prev";
		csv += ";total";
		csv += ";count";
		csv += ";highest";

		var date = System.DateTime.Now;
		for (int i = 0; i < 7; i++)
		{
            var day = date.AddDays(-i);
            string index = ((day.Year * 1000) + day.DayOfYear).ToString();
			csv += ";" + index + "_highest";
			csv += ";" + index + "_total";
			csv += ";" + index + "_count";
		}
		
		foreach (var item in VarManager.lookup)
		{
			var store = item.Value.store;
			
			csv += "\n";
			csv += item.Key;
			csv += ";" + store.last;
			csv += ";" + store.prev;
			csv += ";" + store.total;
			csv += ";" + store.count;
			csv += ";" + store.highest;
			
			for (int i = 0; i < 7; i++)
			{
                var day = date.AddDays(-i);
                int index = day.Year * 1000 + day.DayOfYear;
				
				csv += ";" + ((store.highestHistory.ContainsKey(index)) ? store.highestHistory[index] : 0);
				csv += ";" + ((store.totalHistory.ContainsKey(index)) ? store.totalHistory[index] : 0);
				csv += ";" + ((store.countHistory.ContainsKey(index)) ? store.countHistory[index] : 0);
			}
		}

		return csv;
	}

    /// <summary>
    /// Builds the same CSV layout from the older per-key prefs, with one row per VarAttribute name
    /// found by the same reflection scan as VarManager.Initialize, and reads 0 for any absent key.
    /// </summary>
    public static string Migrate()
    {
        var variables = new List<string>();

        var thisAssembly = typeof(VarManager).Assembly;

        foreach (var type in thisAssembly.GetTypes())
        {
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                var atts = field.GetCustomAttributes(false);
                for (int i = 0; i < atts.Length; i++)
                {
                    var att = atts[i] as VarAttribute;
                    if (att != null)
                        variables.Add(att.name);
                }
            }
            foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                var atts = property.GetCustomAttributes(false);
                for (int i = 0; i < atts.Length; i++)
                {
                    var att = atts[i] as VarAttribute;
                    if (att != null)
                        variables.Add(att.name);
                }
            }
        }

        string csv = string.Empty;
        // Headers!
        csv += "type";
        csv += ";last";
        csv += ";prev";
        csv += ";total";
        csv += ";count";
        csv += ";highest";

        var date = System.DateTime.Now;
        for (int i = 0; i < 7; i++)
        {
            var day = date.AddDays(-i);
            string index = ((day.Year * 1000) + day.DayOfYear).ToString();
            csv += ";" + index + "_highest";
            csv += ";" + index + "_total";
            csv += ";" + index + "_count";
        }

        foreach (var item in variables)
        {
            csv += "\n";
            csv += item;
            csv += ";" + EncryptedPlayerPrefs.GetInt("var_" + item + "_last", 0);
			csv += ";" + EncryptedPlayerPrefs.GetInt("var_" + item + "_prev", 0);
			csv += ";" + EncryptedPlayerPrefs.GetInt("var_" + item + "_total", 0);
			csv += ";" + EncryptedPlayerPrefs.GetInt("var_" + item + "_count", 0);
			csv += ";" + EncryptedPlayerPrefs.GetInt("var_" + item + "_highest", 0);

            for (int i = 0; i < 7; i++)
            {
                var day = date.AddDays(-i);
                // Older prefs key days as Year_DayOfYear, while the header row uses Year * 1000 +
                // DayOfYear; the column order matches, so each value lands under its own day.
                string index = day.Year + "_" + day.DayOfYear;

                csv += ";" + EncryptedPlayerPrefs.GetInt("var_" + item + "_highest_" + index, 0);
                csv += ";" + EncryptedPlayerPrefs.GetInt("var_" + item + "_total_" + index, 0);
                csv += ";" + EncryptedPlayerPrefs.GetInt("var_" + item + "_count_" + index, 0);
			}
        }
		return csv;
	}
}
}

namespace TMPro
{
    /// <summary>
    /// Ordered callback list: the linked list keeps insertion order for Call, and the dictionary
    /// maps each delegate to its node, so Add can skip duplicates and Remove can unlink without
    /// searching.
    /// </summary>
    public class FastAction
	{
		LinkedList<Action> delegates = new LinkedList<Action>();
		Dictionary<Action, LinkedListNode<Action>> lookup = new Dictionary<Action, LinkedListNode<Action>>();
		
		public void Add(Action rhs)
		{
			// Delegates compare equal by target and method, so adding an equal delegate again is
			// ignored and it still runs once per Call.
			if (lookup.ContainsKey(rhs))
				return;
			lookup[rhs] = delegates.AddLast(rhs);
		}

		public void Remove(Action rhs)
		{
			LinkedListNode<Action> node;
			if (lookup.TryGetValue(rhs, out node))
			{
				lookup.Remove(rhs);
				delegates.Remove(node);
			}
		}
		
		public void Call()
		{
			// Callbacks run in the order they were added.
			for (LinkedListNode<Action> current = delegates.First; current != null; current = current.Next)
				current.Value();
		}
	}
	
	/// <summary>
	/// Same as FastAction, except that each callback receives the argument passed to Call.
	/// </summary>
	public class FastAction<A>
	{
		LinkedList<Action<A>> delegates = new LinkedList<Action<A>>();
		Dictionary<Action<A>, LinkedListNode<Action<A>>> lookup = new Dictionary<Action<A>, LinkedListNode<Action<A>>>();
		
		public void Add(Action<A> rhs)
		{
			if (lookup.ContainsKey(rhs))
				return;
			lookup[rhs] = delegates.AddLast(rhs);
		}
		
		public void Remove(Action<A> rhs)
		{
			LinkedListNode<Action<A>> node;
			if (lookup.TryGetValue(rhs, out node))
			{
				lookup.Remove(rhs);
				delegates.Remove(node);
			}
		}
		
		public void Call(A a)
		{
			for (LinkedListNode<Action<A>> current = delegates.First; current != null; current = current.Next)
				current.Value(a);
		}
	}
}
