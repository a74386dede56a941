/*
 * Loads the game's data from one XML file into typed lists by reflection, and hands entries back
 * by enum value. The constructor first maps each entry's zType to its position for every list
 * field, keyed by the enum named after the Info class. Only then does it create each entry, fill
 * its fields through fill, parse and index, and stamp it with its position, so a field can name an
 * entry of any class in any order. Globals is filled last from its own element. Lookups index the
 * lists by enum value, and the Num methods return counts as enum values so callers can loop from
 * 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Offworld.GameCore
{
	/// <summary>
	/// The game's data, one list per Info class, read from one XML file: an element per entry named after its class
	/// less "Info", children named after its fields; enum values and array indices are written as zTypes (or as the
	/// member names of a fixed enum); what is left out is 0, false or NONE.
	/// </summary>
	public class Infos
	{
		/// <summary>
		/// Infos.xml in the program's base directory.
		/// </summary>
		public static readonly string DEFAULT_PATH = Path.Combine(AppContext.BaseDirectory, "Infos.xml");

		/// <summary>
		/// The constructor finds these fields by reflection: an element class name less its first
		/// four letters names both the XML elements and, with "Type" added, the enum in this
		/// namespace that indexes the list; a new list needs both.
		/// </summary>
		public List<InfoAchievement> maAchievements;
		public List<InfoBlackMarket> maBlackMarkets;
		public List<InfoBond> maBonds;
		public List<InfoBuilding> maBuildings;
		public List<InfoBuildingClass> maBuildingClasses;
		public List<InfoCharacter> maCharacters;
		public List<InfoEspionage> maEspionages;
		public List<InfoEventGame> maEventGames;
		public List<InfoHQ> maHQs;
		public List<InfoHQLevel> maHQLevels;
		public List<InfoHandicap> maHandicaps;
		public List<InfoIce> maIces;
		public List<InfoLocation> maLocations;
		public List<InfoModule> maModules;
		public List<InfoPatent> maPatents;
		public List<InfoPerk> maPerks;
		public List<InfoPersonality> maPersonalities;
		public List<InfoResource> maResources;
		public List<InfoResourceLevel> maResourceLevels;
		public List<InfoRulesSet> maRulesSets;
		public List<InfoSabotage> maSabotages;
		public List<InfoTechnologyLevel> maTechnologyLevels;
		public List<InfoTerrain> maTerrains;
		public List<InfoUnit> maUnits;
		public List<InfoText> maTexts;
		/// <summary>
		/// Filled after all lists, from the single Globals element, which must exist or fill fails
		/// on a null element.
		/// </summary>
		public InfoGlobals Globals = new InfoGlobals();

		// zType to index, per data enum
		protected Dictionary<Type, Dictionary<string, int>> mdTypes = new Dictionary<Type, Dictionary<string, int>>();

		public Infos(string zPath)
		{
			// Throws if the file is missing or is not well-formed XML; nothing is kept from a
			// failed load.
			XElement pRoot = XElement.Load(zPath);
			// Only the List<> fields are generic; Globals is not, and mdTypes is not public, so
			// neither is taken as a list.
			FieldInfo[] aLists = typeof(Infos).GetFields().Where(p => p.FieldType.IsGenericType).ToArray();
			// Every zType is known before any field is read, so a field can name an entry of any class.
			foreach (FieldInfo pList in aLists)
			{
				// For example InfoBuilding gives "Building", the name of its XML elements.
				string zName = pList.FieldType.GetGenericArguments()[0].Name.Substring(4);
				// Position in document order: the third Building element maps to 2. A duplicate
				// zType makes ToDictionary throw, and an entry without a zType child throws on
				// .Value.
				mdTypes[Type.GetType(typeof(Infos).Namespace + "." + zName + "Type")] = pRoot.Elements(zName).Select((p, i) => (p.Element("zType").Value, i)).ToDictionary(p => p.Item1, p => p.Item2);
			}
			foreach (FieldInfo pList in aLists)
			{
				// Second pass: each entry is filled only now, when every enum's zTypes are known.
				Type pInfo = pList.FieldType.GetGenericArguments()[0];
				IList aInfos = (IList)Activator.CreateInstance(pList.FieldType);
				foreach (XElement pEntry in pRoot.Elements(pInfo.Name.Substring(4)))
				{
					InfoBase pBase = (InfoBase)fill(Activator.CreateInstance(pInfo), pEntry);
					// The same document order as in the first pass, so this position matches the
					// index the zType was given there; it overrides whatever fill read into
					// miType.
					pBase.miType = aInfos.Count;
					FieldInfo pType = pInfo.GetField("meType");
					// Only classes that declare meType get it: entry 2 of Building gets
					// BuildingType value 2.
					pType?.SetValue(pBase, Enum.ToObject(pType.FieldType, pBase.miType));
					aInfos.Add(pBase);
				}
				// The list is stored only once complete; entries refer to each other by enum
				// value, not by object.
				pList.SetValue(this, aInfos);
			}
			fill(Globals, pRoot.Element("Globals"));
		}

		/// <summary>
		/// Sets every public field of pInfo, inherited ones included, from the child element of the
		/// same name, and returns pInfo so calls can be chained.
		/// </summary>
		protected virtual object fill(object pInfo, XElement pEntry)
		{
			foreach (FieldInfo pField in pInfo.GetType().GetFields())
			{
				Type eField = pField.FieldType;
				// A missing element leaves pValue null, and the field gets its default through
				// parse.
				XElement pValue = pEntry.Element(pField.Name);
				// an array, or a List<> where a caller takes the values as a list
				Type eElement = eField.IsArray ? eField.GetElementType() : eField.IsGenericType ? eField.GetGenericArguments()[0] : null;
				if (eElement != null)
				{
					// Without an Index attribute, slots are indexed by ResourceType.
					Type eIndex = pField.GetCustomAttribute<IndexAttribute>()?.meType ?? typeof(ResourceType);
					// A data enum is sized by its entry count, and a fixed enum by its NUM_TYPES
					// member, which it must have. With 3 resources,
					// <maiResourceInput><RESOURCE_IRON>2</RESOURCE_IRON></maiResourceInput> gives
					// {0,2,0} if iron is entry 1.
					Array aValues = Array.CreateInstance(eElement, mdTypes.TryGetValue(eIndex, out var dTypes) ? dTypes.Count : (int)Enum.Parse(eIndex, "NUM_TYPES"));
					for (int i = 0; i < aValues.Length; i++)
					{
						// Every slot starts at its default, so only the slots written in the XML
						// differ.
						aValues.SetValue(parse(eElement, null), i);
					}
					foreach (XElement pItem in pValue?.Elements() ?? Enumerable.Empty<XElement>())
					{
						// The child's name is the index: a zType or a member name. An unknown name
						// throws from index.
						aValues.SetValue(parse(eElement, pItem.Value), index(eIndex, pItem.Name.LocalName));
					}
					// A List<> is built from the filled array, so it has the array's length and
					// order.
					pField.SetValue(pInfo, eField.IsArray ? aValues : Activator.CreateInstance(eField, aValues));
				}
				else
				{
					// Scalars take the element's text, or their default when it is absent.
					pField.SetValue(pInfo, parse(eField, pValue?.Value));
				}
			}
			return pInfo;
		}

		protected virtual object parse(Type eValue, string zValue)
		{
			if (eValue.IsEnum)
			{
				// An enum left out becomes -1. A given value is looked up by zType or member name,
				// not parsed as a number.
				return Enum.ToObject(eValue, (zValue == null) ? -1 : index(eValue, zValue));
			}
			if (zValue == null)
			{
				// A missing number or bool becomes 0 or false, and a missing string null.
				return eValue.IsValueType ? Activator.CreateInstance(eValue) : null;
			}
			// Convert.ChangeType throws FormatException on text that doesn't fit the type, such as
			// "1" for a bool.
			return Convert.ChangeType(zValue, eValue);
		}

		protected virtual int index(Type eEnum, string zType)
		{
			// Data enums use the zType map; enums with no map must have a member spelled exactly
			// as zType. Unknown names throw KeyNotFoundException or ArgumentException.
			return mdTypes.TryGetValue(eEnum, out var dTypes) ? dTypes[zType] : (int)Enum.Parse(eEnum, zType);
		}

		public virtual T getType<T>(string zType)
		{
			// Turns a zType into its typed value; "BUILDING_STEEL_MILL" gives its position among
			// the Building elements.
			return (T)Enum.ToObject(typeof(T), index(typeof(T), zType));
		}

		public virtual InfoAchievement achievement(AchievementType e)
		{
			// Each lookup below indexes by the enum's integer value, so NONE (-1) or a value past
			// the count throws ArgumentOutOfRangeException.
			return maAchievements[(int)e];
		}

		public virtual InfoBlackMarket blackMarket(BlackMarketType e)
		{
			return maBlackMarkets[(int)e];
		}

		public virtual BlackMarketType blackMarketsNum()
		{
			// A count returned as the enum, so callers can write for (e = 0; e <
			// blackMarketsNum(); e++).
			return (BlackMarketType)maBlackMarkets.Count;
		}

		public virtual InfoBond bond(BondType e)
		{
			return maBonds[(int)e];
		}

		public virtual BondType bondsNum()
		{
			return (BondType)maBonds.Count;
		}

		public virtual InfoBuilding building(BuildingType e)
		{
			return maBuildings[(int)e];
		}

		public virtual BuildingType buildingsNum()
		{
			return (BuildingType)maBuildings.Count;
		}

		public virtual InfoBuildingClass buildingClass(BuildingClassType e)
		{
			return maBuildingClasses[(int)e];
		}

		public virtual InfoCharacter character(CharacterType e)
		{
			return maCharacters[(int)e];
		}

		public virtual InfoEspionage espionage(EspionageType e)
		{
			return maEspionages[(int)e];
		}

		public virtual EspionageType espionagesNum()
		{
			return (EspionageType)maEspionages.Count;
		}

		public virtual InfoEventGame eventGame(EventGameType e)
		{
			return maEventGames[(int)e];
		}

		public virtual InfoHQ HQ(HQType e)
		{
			return maHQs[(int)e];
		}

		public virtual List<InfoHQ> HQs()
		{
			// Returns the stored list itself, so changes to it change the game data.
			return maHQs;
		}

		public virtual HQLevelType HQLevelsNum()
		{
			return (HQLevelType)maHQLevels.Count;
		}

		public virtual InfoHandicap handicap(HandicapType e)
		{
			return maHandicaps[(int)e];
		}

		public virtual InfoIce ice(IceType e)
		{
			return maIces[(int)e];
		}

		public virtual IceType icesNum()
		{
			return (IceType)maIces.Count;
		}

		public virtual InfoLocation location(LocationType e)
		{
			return maLocations[(int)e];
		}

		public virtual InfoModule module(ModuleType e)
		{
			return maModules[(int)e];
		}

		public virtual List<InfoModule> modules()
		{
			return maModules;
		}

		public virtual InfoPatent patent(PatentType e)
		{
			return maPatents[(int)e];
		}

		public virtual PatentType patentsNum()
		{
			return (PatentType)maPatents.Count;
		}

		public virtual InfoPerk perk(PerkType e)
		{
			return maPerks[(int)e];
		}

		public virtual List<InfoPerk> perks()
		{
			return maPerks;
		}

		public virtual PerkType perksNum()
		{
			return (PerkType)maPerks.Count;
		}

		public virtual InfoPersonality personality(PersonalityType e)
		{
			return maPersonalities[(int)e];
		}

		public virtual InfoResource resource(ResourceType e)
		{
			return maResources[(int)e];
		}

		public virtual List<InfoResource> resources()
		{
			return maResources;
		}

		public virtual ResourceType resourcesNum()
		{
			return (ResourceType)maResources.Count;
		}

		public virtual InfoResourceLevel resourceLevel(ResourceLevelType e)
		{
			return maResourceLevels[(int)e];
		}

		public virtual ResourceLevelType resourceLevelsNum()
		{
			return (ResourceLevelType)maResourceLevels.Count;
		}

		public virtual InfoRulesSet rulesSet(RulesSetType e)
		{
			return maRulesSets[(int)e];
		}

		public virtual InfoSabotage sabotage(SabotageType e)
		{
			return maSabotages[(int)e];
		}

		public virtual SabotageType sabotagesNum()
		{
			return (SabotageType)maSabotages.Count;
		}

		public virtual InfoTechnologyLevel technologyLevel(TechnologyLevelType e)
		{
			return maTechnologyLevels[(int)e];
		}

		public virtual TechnologyLevelType technologyLevelsNum()
		{
			return (TechnologyLevelType)maTechnologyLevels.Count;
		}

		public virtual InfoTerrain terrain(TerrainType e)
		{
			return maTerrains[(int)e];
		}

		public virtual TerrainType terrainsNum()
		{
			return (TerrainType)maTerrains.Count;
		}

		public virtual InfoUnit unit(UnitType e)
		{
			return maUnits[(int)e];
		}

		public virtual InfoText text(TextType e)
		{
			return maTexts[(int)e];
		}
	}
}
