/*
 * Loads a CSS-like style sheet text into an in-memory table of selectors and typed property
 * values, then applies those values to Android views. Initialize builds the table by parsing the
 * bundled styles, the OS-specific styles and an optional downloaded sheet, in that order, so later
 * sheets override earlier ones through Add. Parse strips comments, splits rules, converts each
 * value to the type ApplyStyles expects (scaled dimensions, colors, gravity flags, typefaces,
 * cached image paths) and stores it with Add. Get merges the entries for several space-separated
 * selectors, and ApplyStyles casts the merged values onto a view and its layout parameters.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Drawing;
using System.Timers;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using quanerel.Core.Utilities;
using quanerel.Core.DataSources;
using quanerel.norreVan.Utilities;

using Android;
using Android.OS;
using Android.Util;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Text.Method;
using Android.Graphics;
using Android.Graphics.Drawables;

using Color = Android.Graphics.Color;
using LayoutParams = Android.Views.ViewGroup.LayoutParams;

namespace quanerel.Core.Managers
{
	/// <summary>
	/// Holds all parsed styles as instance state; the constructor runs Initialize, which creates
	/// the tables that Add, Get and ApplyStyles index directly.
	/// </summary>
	public class StyleManager
	{
		/// <summary>
		/// Appended to a selector to find its Android-only variant; both Get overloads look it up,
		/// so "header" also matches a rule named "header.Android".
		/// </summary>
		private readonly string OSSelectorSuffix = ".Android";
		/// <summary>
		/// Appended to a selector to find a scale-specific variant; it is public and writable, and
		/// only Get(selectors) consults it, so a rule named "header.1X" is merged on top of
		/// "header" while this value is ".1X".
		/// </summary>
		public string ScaleSuffix = ".1X";
		
		/// <summary>
		/// Multiplies every parsed FontSize, so FontSize: 32 is stored as 16.
		/// </summary>
		private readonly float FontScaleFactor = 0.5f;
		/// <summary>
		/// Keys consumed by the Typeface step in Parse and passed over by the per-property loop.
		/// </summary>
		private readonly List<string> FontStyles = new List<string> {"FontName", "FontStyle", "FontWeight"};
		/// <summary>
		/// Values for these keys go through float.Parse and GetDP before storage and are read back
		/// in ApplyStyles with an (int) cast; the literal "-1" is stored as -1.
		/// </summary>
		private readonly List<string> DimensionStyles = new List<string> {"Width", "Height", "MaxWidth", "MaxHeight", "MinWidth", "MinHeight", "Top", "Left", "Right", "Bottom", "Margin", "MarginTop", "MarginLeft", "MarginRight", "MarginBottom", "Padding", "PaddingTop", "PaddingLeft", "PaddingRight", "PaddingBottom", "CellSpacing", "VerticalSpacing", "HorizontalSpacing", "BorderWidth", "BorderRadius", "BorderRadiusNW", "BorderRadiusNE", "BorderRadiusSE", "BorderRadiusSW"};
		/// <summary>
		/// Stored as raw floats with no scaling; Alpha is assigned to View.Alpha and WidthPercent
		/// is divided by 100 into a TableRow weight.
		/// </summary>
		private readonly List<string> FloatStyles = new List<string> {"Alpha", "WidthPercent"};
		private readonly List<string> IntegerStyles = new List<string> {};
		/// <summary>
		/// Parsed with bool.Parse, so only "true" or "false" in any case are accepted; other text
		/// throws and the property is dropped.
		/// </summary>
		private readonly List<string> BooleanStyles = new List<string> {"Hidden", "AutoShrinkFont"};
		/// <summary>
		/// Values for these keys are looked up as words in StyleValueMappings; an unknown word
		/// throws and the property is dropped.
		/// </summary>
		private readonly List<string> MappedStyles = new List<string> {"ImageScale", "Orientation"};
		
		/// <summary>
		/// Renames a key before any other handling, so "Opacity" is treated exactly like "Alpha".
		/// </summary>
		private Dictionary<string, string> StyleNameMappings = new Dictionary<string, string>
		{
			{"Opacity", "Alpha"}			
		};
		
		/// <summary>
		/// Translates style words into Android enums; shared by ImageScale, Orientation and
		/// TextAlignment, where the gravity entries can be combined with commas.
		/// </summary>
		private Dictionary<string, object> StyleValueMappings = new Dictionary<string, object>
		{
			{"Top", GravityFlags.Top},
			{"Left", GravityFlags.Left},
			{"Right", GravityFlags.Right},
			{"Middle", GravityFlags.CenterVertical},
			{"Center", GravityFlags.CenterHorizontal},
			{"Bottom", GravityFlags.Bottom},
			{"Fit", ImageView.ScaleType.FitCenter},
			{"Fill", ImageView.ScaleType.CenterCrop},
			{"Vertical", Orientation.Vertical},
			{"Horizontal", Orientation.Horizontal}
		};
		
		#region Style Attributes
		/// <summary>
		/// Selector name to property name to converted value; the string "NULL" is stored as a
		/// marker that removes the property when selectors are merged in Get.
		/// </summary>
		private Dictionary<string, Dictionary<string, object>> Styles = null;
		/// <summary>
		/// Glyph name, without any GLYPHICON. prefix, to its character; the first definition of a
		/// name is kept.
		/// </summary>
		private Dictionary<string, char> Glyphs = null;
		#endregion
	
		public StyleManager()
		{
			Initialize();
		}
		
		/// <summary>
		/// Rebuilds both tables from scratch, so calling it again discards any styles added since
		/// the last call.
		/// </summary>
		public void Initialize()
		{
			Styles = new Dictionary<string, Dictionary<string, object>>();
			Glyphs = new Dictionary<string, char>();
			
			int RequestTimeout = HttpRequest.RequestTimeout;
			// The shorter timeout stays in force across all three Parse calls, so image downloads
			// made while parsing use it too; the old value is restored at the end.
			HttpRequest.RequestTimeout = 2000;
				// Bundled styles first, then OS styles, so a rule repeated in the OS file
				// overwrites the bundled value for the same selector and property.
				Parse(FileUtilities.ReadText(CoreGlobals.Styles));
				Parse(FileUtilities.ReadText(CoreGlobals.OSStyles));
			
				// The fetch runs only with a non-empty API key and a network connection; otherwise
				// the previously saved download, if any, is still parsed below.
				if(MobileApp.ApiKey != null && MobileApp.ApiKey != "" && MobileApp.NetworkConnected())
				{
					try
					{
						// Any exception here is swallowed, leaving the last saved file and its
						// recorded path unchanged.
						string styles = HttpRequest.GetString(MobileApp.UrlManager.Get("styles"), CachingMode.None);
						
						if(styles != null)
						{
							// The download is saved to a persistent file and its path recorded.
							// The Parse below then reads the last successful download even when offline
							// or when the fetch fails.
							FileReference file = FileUtilities.Write("Caches/Persistent/App.Additional.style", styles);
							Properties.Set("ADDITIONAL STYLES", file.Path); 
						}
					}
					catch(Exception e){}
				}
				
				// Parsed last, so downloaded rules override both local sheets.
				Parse(FileUtilities.ReadText(Properties.GetString("ADDITIONAL STYLES")));
			HttpRequest.RequestTimeout = RequestTimeout;
		}
		
		public void Dispose()	{}
		#region Parse Style
		/// <summary>
		/// Accepts a whole sheet of rules written as selector { Key: value; ... } and merges them
		/// into Styles; null input does nothing. Each rule goes through three passes: collect raw
		/// key/value strings, register glyphs and build the Typeface, then convert and Add each
		/// remaining property. A failure in one property drops only that property, and an exception
		/// elsewhere in a rule drops the rest of that rule.
		/// </summary>
		public void Parse(string styles)
		{
			if(styles != null)
			{	
				bool isComment = false;
				// Cleaned lines are joined with no separator, so a value broken across two lines
				// is glued together, e.g. "Width: 1" and "0;" become "Width: 10;".
				string totalCleanStyles = "";
				string[] lines = styles.Split('\n');
				// Clean Comment
				foreach (string line in lines) 
				{
					string edittedLine = line;
					
					if(isComment && edittedLine.Contains("*/"))
					{
						edittedLine = edittedLine.Substring(line.IndexOf("*/") + 2);
						isComment = false;
					}
					
					if(!isComment)
					{
						if(edittedLine.Contains("/*"))
						{
							int commentEnd = edittedLine.IndexOf("*/", edittedLine.IndexOf("/*") + 2);
							totalCleanStyles += edittedLine.Substring(0, edittedLine.IndexOf("/*")) + (commentEnd != -1 ? edittedLine.Substring(commentEnd + 2).Trim() : "");
							isComment = commentEnd == -1;
						}
						else if(Regex.IsMatch(edittedLine, "(?<!:)//"))
						{
							// A "//" right after ':' belongs to an address such as http://, not a comment.
							totalCleanStyles += edittedLine.Substring(0, Regex.Match(edittedLine, "(?<!:)//").Index);
						}
						else
						{
							totalCleanStyles += edittedLine.Trim();
						}
					}
				}
				// Parse Styles
				string[] parts = totalCleanStyles.Split(new char[]{'{', '}'});
				// After splitting on both braces, even indexes hold selectors and odd indexes hold
				// rule bodies, so "a{X:1}b{Y:2}" gives a with X:1 and b with Y:2; a piece with no
				// following body throws on parts[i + 1] and is caught.
				for(int i = 0; i < parts.Length; i += 2)
				{
					try
					{
						// Clean Selector
						
						Dictionary<string, string> styleInfo = new Dictionary<string, string>();
						string style = parts[i].Trim();
				
				
						// Clean Properties 
						string props = parts[i + 1].Trim();
						// Each segment is split at its first colon only, so values such as
						// addresses keep their own colons; segments with no colon are ignored.
						foreach(string prop in props.Split(';'))
						{	
							if(prop != null && prop.Contains(":"))
							{
								string key = prop.Substring(0, prop.IndexOf(":")).Trim();
								string val = prop.Substring(prop.IndexOf(":") + 1).Trim();
								
								// Renaming happens before shorthand expansion and duplicate
								// checks, so Opacity and Alpha share one slot.
								if(StyleNameMappings.ContainsKey(key))
								{
									key = StyleNameMappings[key];
								}
								
								// Shorthand fills only sides not yet set in this rule, while a
								// later side-specific key overwrites; both "Padding: 8;
								// PaddingTop: 4" and "PaddingTop: 4; Padding: 8" give PaddingTop 4
								// and the other three sides 8.
								if(key == "Margin" || key == "Padding")
								{
									string[] keys = new string[] {"Top", "Left", "Right", "Bottom"};
									for(int j = 0; j < keys.Length; j++)
									{
										if(!styleInfo.ContainsKey(key + keys[j]))
											styleInfo.Add(key + keys[j], val);
									}
								}
								else
								{
									// Within one rule a repeated key keeps its last value.
									if(styleInfo.ContainsKey(key))
									{
										styleInfo[key] = val;
									}				
									else
									{
										styleInfo.Add(key, val);
									}
								}
							}
						}
						
						foreach(KeyValuePair<string, string> info in styleInfo)
						{
							// Any rule with a Glyph key registers its selector as a glyph name;
							// the value is also stored as an ordinary string style by the loop
							// below, which ApplyStyles turns into button or text content.
							if(info.Key == "Glyph")
							{
								string glyphName = style;
								// The prefix test ignores case and cuts ten characters, so
								// "GlyphIcon.Star" registers as "Star".
								if(glyphName.ToUpper().StartsWith("GLYPHICON."))
								{
									glyphName = glyphName.Substring(10);
								}
								
								// An existing name is kept, so the first sheet to define a glyph
								// wins, unlike ordinary styles where later values replace earlier
								// ones.
								if(!Glyphs.ContainsKey(glyphName))
								{
									Glyphs.Add(glyphName, info.Value.ToCharGlyph());
								}
							}
						}
						
						try
						{
							// FontName, FontStyle and FontWeight together produce one Typeface,
							// stored as "Font". The raw keys are skipped in the loop below.
							if(styleInfo.ContainsKey("FontName") || styleInfo.ContainsKey("FontStyle") || styleInfo.ContainsKey("FontWeight"))
							{
								TypefaceStyle fontStyle = TypefaceStyle.Normal;
								
								// Weight and style are compared without case: BOLD with ITALIC
								// gives BoldItalic, either alone gives Bold or Italic, anything
								// else stays Normal.
								if(styleInfo.ContainsKey("FontWeight") && styleInfo["FontWeight"].ToUpper() == "BOLD" && styleInfo.ContainsKey("FontStyle") && styleInfo["FontStyle"].ToUpper() == "ITALIC")
								{
									fontStyle = TypefaceStyle.BoldItalic;
								}
								else if(styleInfo.ContainsKey("FontWeight") && styleInfo["FontWeight"].ToUpper() == "BOLD")
								{
									fontStyle = TypefaceStyle.Bold;
								}
								else if(styleInfo.ContainsKey("FontStyle") && styleInfo["FontStyle"].ToUpper() == "ITALIC")
								{
									fontStyle = TypefaceStyle.Italic;
								}
								
								Typeface font = null;
								
								if(styleInfo.ContainsKey("FontName"))
								{
									// The icon font name is matched without case and loaded from
									// the app assets through MobileApp.MainScreen; any other name
									// is passed to Typeface.Create as a family name.
									if(styleInfo["FontName"].ToUpper() == "QUANERELICONS")
									{
										font = Typeface.Create(Typeface.CreateFromAsset(MobileApp.MainScreen.Assets, "Fonts/quanerelIcons.otf"), fontStyle);
									}
									else
									{
										font = Typeface.Create(styleInfo["FontName"], fontStyle);
									}
								}
								else
								{
									// With only a weight or style given, the default typeface is
									// restyled.
									font = Typeface.Create(Typeface.Default, fontStyle);
								}
							
								Add(style, "Font", font);
							}
						}
						catch (Exception){}
						
						
						
						foreach(KeyValuePair<string, string> info in styleInfo)
						{
							try
							{
								string key = info.Key;
								string val = info.Value;

								if(!FontStyles.Contains(key))
								{
									// Empty, AUTO and NONE in any case store the "NULL" marker
									// rather than nothing, so this selector can cancel a value
									// inherited from an earlier selector when Get merges them.
									if(val == null || val.Trim() == "" || val.ToUpper() == "AUTO" || val.ToUpper() == "NONE")
									{
										Add(style, key, "NULL");
									}
									else if(DimensionStyles.Contains(key))
									{
										// -1 is a marker (a position left unchanged), not a length, so it is not scaled.
										Add(style, key, val == "-1" ? -1 : float.Parse(val).GetDP());
									}
									else if(FloatStyles.Contains(key))
									{
										Add(style, key, float.Parse(val));
									}
									else if(IntegerStyles.Contains(key))
									{
										Add(style, key, int.Parse(val));
									}
									else if(BooleanStyles.Contains(key))
									{
										Add(style, key, bool.Parse(val));
									}
									else if(MappedStyles.Contains(key))
									{
										Add(style, key, StyleValueMappings[val]);
									}
									else if(key == "FontSize")
									{
										Add(style, key, float.Parse(val) * FontScaleFactor);
									}
									else if(key == "TextAlignment")
									{
										if(val == "" || val.ToUpper() == "NONE")
										{
											Add(style, key, null);
										}
										else if(val.Contains(","))
										{
											// Comma-separated words are OR-ed together, e.g.
											// "Center, Middle" gives CenterHorizontal |
											// CenterVertical, while a single word is looked up
											// directly; an unknown word throws and drops the
											// property.
											GravityFlags align = GravityFlags.NoGravity;
											foreach(string part in val.Split(','))
											{
												align |= (GravityFlags)StyleValueMappings[part.Trim()];
											}
											Add(style, key, align);
										}
										else
										{
											Add(style, key, StyleValueMappings[val]);
										}
									}
									else if(key == "BackgroundImage" || key == "Image")
									{
										if(val == "" || val.ToUpper() == "NONE")
										{
											Add(style, key, null);
										}
										else
										{
											// ImageContainer from the same rule is prefixed to the
											// file name, with a trailing slash added if missing,
											// and the cached copy lives under the same relative
											// path.
											string imageContainer = "";
											
											if(styleInfo.ContainsKey("ImageContainer"))
											{
												imageContainer = styleInfo["ImageContainer"];
												if(!imageContainer.EndsWith("/")) 
													imageContainer = imageContainer + "/";
											}
											
											// Lookup order is the plain path, then the persistent
											// cache, then a download; what gets stored is the path
											// that was found or written, which ApplyStyles later
											// reads with FileUtilities.Read.
											if(FileUtilities.Exists(imageContainer + val))
											{
												Add(style, key, imageContainer + val);
											}
											else if(FileUtilities.Exists("Caches/Persistent/" + imageContainer + val))
											{
												Add(style, key, "Caches/Persistent/" + imageContainer + val);
											}
											else
											{
												try
												{
													// The file name is resolved to a full address by
													// UrlManager and the bytes are saved into the cache
													// before the path is stored, so later runs find them
													// without a download; on failure the property is
													// left unset.
													byte[] image = HttpRequest.GetByte(MobileApp.UrlManager.GetFullUrl(val));
													FileUtilities.Write("Caches/Persistent/" + imageContainer + val, image);
													Add(style, key, "Caches/Persistent/" + imageContainer + val);
													image = null;
												}
												catch(Exception e){}
											}
										}
									}
									else if(key == "BackgroundColor" || key == "FontColor" || key == "TextColor" || key == "BorderColor" || key == "ForegroundColor" || key == "ImageColor" || key == "BackgroundImageColor")
									{
										// Colors are written as "r,g,b" decimal components and
										// built with the three-argument Color constructor, e.g.
										// "255,0,0" is red; "transparent" in any case gives
										// Color.Transparent, and fewer than three parts or
										// non-numbers throw and drop the property.
										Color color = Color.Transparent;
										if(val.ToUpper() != "TRANSPARENT")
										{
											string[] rgb = val.Split(',');
											color = new Color(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
										}
										
										Add(style, key, color);
									}
									else if(key == "Shadow")
									{
										// The Shadow value is the radius; the color comes from
										// ShadowColor, else BorderColor, else black.
										if(styleInfo.ContainsKey("ShadowColor") && val.ToUpper() != "TRANSPARENT")
										{
											string[] rgb = styleInfo["ShadowColor"].Split(',');
											Add(style, "ShadowColor", new Color(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2])));
										}
										else if(styleInfo.ContainsKey("BorderColor") && val.ToUpper() != "TRANSPARENT")
										{
											string[] rgb = styleInfo["BorderColor"].Split(',');
											Add(style, "ShadowColor", new Color(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2])));
										}
										else
										{
											Add(style, "ShadowColor", Color.Black);
										}
										// Opacity is fixed at 0.8. With radius r after GetDP, the
										// offset is (0, 1.5r) when ShadowDirection is DOWN and (r,
										// 1.5r) otherwise; e.g. r = 4 gives (0, 6) or (4, 6).
										Add(style, "ShadowOpacity", 0.8f);
										Add(style, "ShadowRadius", float.Parse(val).GetDP());
										if(styleInfo.ContainsKey("ShadowDirection") && styleInfo["ShadowDirection"].ToUpper() == "DOWN")
											Add(style, "ShadowOffset", new SizeF(0, float.Parse(val).GetDP() * 1.5f));
										else
											Add(style, "ShadowOffset", new SizeF(float.Parse(val).GetDP(), float.Parse(val).GetDP() * 1.5f));
									}	
									else
									{
										// Unlisted keys such as Glyph, WordWrap, ImageContainer
										// and the alignment keys are stored as the trimmed string.
										Add(style, key, val);
									}
								}
							}
							catch (Exception) {}
						}
					}
					catch (Exception){}
				}
			}
		}
		#endregion
		#region Helper Functions
		/// <summary>
		/// Sets one property on one selector, creating the selector entry on first use. A non-null
		/// value replaces any existing one, a null value removes it, and a null selector or
		/// property does nothing. The "NULL" string is not null, so it is stored like any other
		/// value.
		/// </summary>
		public void Add(string selector, string property, object style)
		{
			if(selector != null && property != null)
			{
				if(!Styles.ContainsKey(selector))
					Styles.Add(selector, new Dictionary<string, object>());
			
				if(Styles[selector].ContainsKey(property))
				{
					if(style == null)
					{
						Styles[selector].Remove(property);
					}
					else
					{
						Styles[selector][property] = style;
					}
				}
				else if(style != null)
				{
					Styles[selector].Add(property, style);
				}
			}
		}
		
		/// <summary>
		/// Returns the glyph character as a one-character string, or null when the name is null or
		/// unknown.
		/// </summary>
		public string Glyph(string name)
		{
			if(Glyphs != null && name != null && Glyphs.ContainsKey(name))
				return Glyphs[name].ToString();
			
			return null;
		}
		#endregion
		#region Get Styles
		/// <summary>
		/// Merges every matching entry for the space-separated selectors, left to right, and for
		/// each selector its four variants in the order plain, scale, OS, OS plus scale; each later
		/// match overwrites earlier keys. Example: "card wide" reads card, card.1X, card.Android,
		/// card.Android.1X, then the same four for wide, so wide wins on shared keys. Returns null,
		/// not an empty table, when nothing matched.
		/// </summary>
		public Dictionary<string, object> Get(string selectors)
		{
			Dictionary<string, object> styles = null;
			foreach(string selector in selectors.Split(' '))
			{
				foreach(string s in new string[] {selector, selector + ScaleSuffix, selector + OSSelectorSuffix, selector + OSSelectorSuffix + ScaleSuffix})
				{
					if(Styles.ContainsKey(s))
					{
						if(styles == null)
							styles = new Dictionary<string, object>();
						
						#region Add/Merge/Remove Styles
						foreach(KeyValuePair<string, object> pair in Styles[s])
						{
							if(styles.ContainsKey(pair.Key))
							{
								// The marker deletes a value set by an earlier match, and when
								// there is nothing to delete it is skipped, so "NULL" never
								// appears in the result.
								if(pair.Value.ToString() == "NULL")
								{
									styles.Remove(pair.Key);
								}
								else
								{
									styles[pair.Key] = pair.Value;
								}
							}
							else if(pair.Value.ToString() != "NULL")
							{
								styles.Add(pair.Key, pair.Value);
							}
						}
						#endregion
					}
				}	
			}
			
			return styles;
		}
		
		public object Get(string selectors, string property)
		{
			return Get(selectors, property, null);
		}
		
		/// <summary>
		/// Looks up one property by scanning the selectors from right to left and stopping at the
		/// first selector that has it, checking the OS variant before the plain name; ScaleSuffix
		/// variants are not consulted. A missing value or the "NULL" marker yields defaultStyle,
		/// and a "NULL" on the rightmost holder does not fall back to earlier selectors.
		/// </summary>
		public object Get(string selectors, string property, object defaultStyle)
		{
			object style = null;
			
			string[] selector = selectors.Split(' ');
			for(int i = selector.Length - 1; i >= 0; i--)
			{
				if(Styles.ContainsKey(selector[i] + OSSelectorSuffix) && Styles[selector[i] + OSSelectorSuffix].ContainsKey(property))
				{
					style = Styles[selector[i] + OSSelectorSuffix][property];
					break;
				}
				else if(Styles.ContainsKey(selector[i]) && Styles[selector[i]].ContainsKey(property))
				{
					style = Styles[selector[i]][property];
					break;
				}
			}
			
			if(style == null || style.ToString() == "NULL")
				style = defaultStyle;
			
			return style;
		}
		
		public Dictionary<string, object> ApplyStyles(View view, string selectors)
		{
			// Takes the parent from the view, so a view not yet attached gets none of the
			// parent-dependent layout handling.
			return ApplyStyles(view, selectors, view != null && view.Parent != null ? (ViewGroup)view.Parent : null);
		}
		
		/// <summary>
		/// Merges the selectors with Get and writes each known property onto the view, then returns
		/// the merged table, or null when nothing matched or the input is empty. All steps share
		/// one try block, so the first failing cast or call silently stops the remaining steps.
		/// parentView picks the LayoutParams type and the position rules and may differ from
		/// view.Parent.
		/// </summary>
		public Dictionary<string, object> ApplyStyles(View view, string selectors, ViewGroup parentView)
		{
			if(view == null || selectors == null || selectors.Trim() == "")
				return null;
			
			Dictionary<string, object> styles = Get(selectors);
			
			if(styles != null)
			{	
				try
				{
					#region View Styles
					// Hidden uses Invisible, so the view keeps its space in the layout.
					if(styles.ContainsKey("Hidden"))
						view.Visibility = (bool)styles["Hidden"] ? ViewStates.Invisible : ViewStates.Visible;
					
					if(styles.ContainsKey("Alpha"))
						view.Alpha = (float)styles["Alpha"];	
					
					if(styles.ContainsKey("BackgroundColor"))
						view.SetBackgroundColor((Color)styles["BackgroundColor"]);
					
					if(styles.ContainsKey("BackgroundImage"))
					{
						// The stored path is read as bytes and decoded into a Drawable; a border
						// or radius style further down replaces this background with a
						// GradientDrawable.
						byte[] backgroundImage = FileUtilities.Read((string)styles["BackgroundImage"]);
						using(Drawable drawable = Drawable.CreateFromStream(new MemoryStream(backgroundImage), null))
							view.SetBackgroundDrawable(drawable);
						backgroundImage = null;
					}
					
					if(view is ImageView)
					{
						ImageView imageView = (ImageView)view;
						
						if(styles.ContainsKey("Image"))
						{
							byte[] image =  FileUtilities.Read((string)styles["Image"]);
							using(Drawable drawable = Drawable.CreateFromStream(new MemoryStream(image), null))
								imageView.SetImageDrawable(drawable);	
							image = null;
						}
						
						if(styles.ContainsKey("ImageScale"))
							imageView.SetScaleType((ImageView.ScaleType)styles["ImageScale"]);				
					}
					
					// Button derives from TextView, so the TextView block below also runs for
					// buttons and its Pt text size replaces the Px size set here.
					if(view is Button)
					{
						Button button = (Button)view;
						
						if(styles.ContainsKey("Font"))
							button.Typeface = (Typeface)styles["Font"];
						
						if(styles.ContainsKey("FontSize"))
							button.SetTextSize(ComplexUnitType.Px, (float)styles["FontSize"]);
						
						if(styles.ContainsKey("FontColor"))
							button.SetTextColor((Color)styles["FontColor"]);
						
						if(styles.ContainsKey("TextAlignment"))
							button.Gravity = (GravityFlags)styles["TextAlignment"];
						
						if(styles.ContainsKey("Glyph"))
							button.Text = ((string)styles["Glyph"]).ToCharGlyph().ToString();
					}
					
					// EditText also derives from TextView, so it passes through this block before
					// its own.
					if(view is TextView || view is quanerel.norreVan.Widget.TextView)
					{
						TextView textView = (TextView)view;
						
						if(styles.ContainsKey("Font"))
							textView.Typeface = (Typeface)styles["Font"];
						
						if(styles.ContainsKey("FontSize"))
							textView.SetTextSize(ComplexUnitType.Pt, (float)styles["FontSize"]);
						
						if(styles.ContainsKey("FontColor"))
							textView.SetTextColor((Color)styles["FontColor"]);
						
						if(styles.ContainsKey("TextAlignment"))
							textView.Gravity = (GravityFlags)styles["TextAlignment"];
						
						// WordWrap forces a single line with an ellipsis at the start, end or
						// middle; other values leave the view unchanged.
						if(styles.ContainsKey("WordWrap"))
						{
							if((string)styles["WordWrap"] == "TruncateHead")
							{
								textView.SetSingleLine(true);
								textView.Ellipsize = TextUtils.TruncateAt.Start;
							}
							else if((string)styles["WordWrap"] == "TruncateTail")
							{
								textView.SetSingleLine(true);
								textView.Ellipsize = TextUtils.TruncateAt.End;
							}
							else if((string)styles["WordWrap"] == "TruncateMiddle")
							{
								textView.SetSingleLine(true);
								textView.Ellipsize = TextUtils.TruncateAt.Middle;
							}
						}
						
						// The stored Glyph string is converted with ToCharGlyph and replaces the
						// view's text.
						if(styles.ContainsKey("Glyph"))
							textView.Text = ((string)styles["Glyph"]).ToCharGlyph().ToString();
						
						if(view is quanerel.norreVan.Widget.TextView && styles.ContainsKey("AutoShrinkFont"))
						{
							((quanerel.norreVan.Widget.TextView)view).AutoFitText = (bool)styles["AutoShrinkFont"];
						}		
					}
					
					if(view is EditText)
					{
						EditText editText = (EditText)view;
						
						if(styles.ContainsKey("Font"))
							editText.Typeface = (Typeface)styles["Font"];
						
						if(styles.ContainsKey("FontSize"))
							editText.SetTextSize(ComplexUnitType.Pt, (float)styles["FontSize"]);
						
						if(styles.ContainsKey("FontColor"))
							editText.SetTextColor((Color)styles["FontColor"]);
						
						// The hint reuses the font color with alpha set to Math.Round(255 * 0.8) =
						// 204.
						if(styles.ContainsKey("FontColor"))
						{
							Color hintColor = (Color)styles["FontColor"];
							hintColor.A = (byte)Math.Round(255 * 0.8);
							editText.SetHintTextColor(hintColor);
						}
						
						if(styles.ContainsKey("TextAlignment"))
							editText.Gravity = (GravityFlags)styles["TextAlignment"];
					}
					
					if(view is LinearLayout)
					{
						LinearLayout linearLayout = (LinearLayout)view;
						
						if(styles.ContainsKey("Orientation"))
							linearLayout.Orientation = (Orientation)styles["Orientation"];
					}
					
					// Padding is always set, with 0 for any side not styled, so applying styles
					// without padding clears padding the view already had.
					view.SetPadding(styles.ContainsKey("PaddingLeft") ? (int)styles["PaddingLeft"] : 0,
					                styles.ContainsKey("PaddingTop") ? (int)styles["PaddingTop"] : 0,
					                styles.ContainsKey("PaddingRight") ? (int)styles["PaddingRight"] : 0,
					                styles.ContainsKey("PaddingBottom") ? (int)styles["PaddingBottom"] : 0);
					
					// The LayoutParams class is chosen from the view's own type first, then the
					// parent's, and a missing Width or Height defaults to MatchParent; the new
					// params replace any the view had, including margins.
					if(styles.ContainsKey("Width") || styles.ContainsKey("Height"))
					{
						if(view is LinearLayout)
						{
							view.LayoutParameters = new LinearLayout.LayoutParams(styles.ContainsKey("Width") ? (int)styles["Width"] : LayoutParams.MatchParent,
							                                                      styles.ContainsKey("Height") ? (int)styles["Height"] : LayoutParams.MatchParent);
						}
						else if(view is RelativeLayout || parentView is RelativeLayout)
						{
							view.LayoutParameters = new RelativeLayout.LayoutParams(styles.ContainsKey("Width") ? (int)styles["Width"] : LayoutParams.MatchParent,
							                                                        styles.ContainsKey("Height") ? (int)styles["Height"] : LayoutParams.MatchParent);
						}
						else if(view is GridView || parentView is GridView)
						{
							view.LayoutParameters = new AbsListView.LayoutParams(styles.ContainsKey("Width") ? (int)styles["Width"] : LayoutParams.MatchParent,
							                                                     styles.ContainsKey("Height") ? (int)styles["Height"] : LayoutParams.MatchParent);
						}
						else if(view is GridLayout)
						{
							view.LayoutParameters = new GridLayout.LayoutParams();
							((GridLayout.LayoutParams)view.LayoutParameters).Width = styles.ContainsKey("Width") ? (int)styles["Width"] : LayoutParams.MatchParent;
							((GridLayout.LayoutParams)view.LayoutParameters).Height = styles.ContainsKey("Height") ? (int)styles["Height"] : LayoutParams.MatchParent;
						}
						else
						{
							view.LayoutParameters = new LayoutParams(styles.ContainsKey("Width") ? (int)styles["Width"] : LayoutParams.MatchParent,
							                                         styles.ContainsKey("Height") ? (int)styles["Height"] : LayoutParams.MatchParent);	
						}
					}
					
					// ImageView gets true maximum sizes; other views get new params that use the
					// max value only when the exact size is absent, with MatchParent otherwise.
					if(styles.ContainsKey("MaxWidth") || styles.ContainsKey("MaxHeight"))
					{
						if(view is ImageView)
						{
							if(styles.ContainsKey("MaxWidth"))
								((ImageView)view).SetMaxWidth((int)styles["MaxWidth"]);
							
							if(styles.ContainsKey("MaxHeight"))
								((ImageView)view).SetMaxHeight((int)styles["MaxHeight"]);
						}
						else if(view is LinearLayout)
						{
							view.LayoutParameters = new LinearLayout.LayoutParams(styles.ContainsKey("MaxWidth") && !styles.ContainsKey("Width") ? (int)styles["MaxWidth"] : LayoutParams.MatchParent,
							                                                      styles.ContainsKey("MaxHeight") && !styles.ContainsKey("Height") ? (int)styles["MaxHeight"] : LayoutParams.MatchParent);
						}
						else if(view is RelativeLayout || parentView is RelativeLayout)
						{
							view.LayoutParameters = new RelativeLayout.LayoutParams(styles.ContainsKey("MaxWidth") && !styles.ContainsKey("Width") ? (int)styles["MaxWidth"] : LayoutParams.MatchParent,
							                                                        styles.ContainsKey("MaxHeight") && !styles.ContainsKey("Height") ? (int)styles["MaxHeight"] : LayoutParams.MatchParent);
						}
						else if(view is GridView || parentView is GridView)
						{
							view.LayoutParameters = new AbsListView.LayoutParams(styles.ContainsKey("MaxWidth") && !styles.ContainsKey("Width") ? (int)styles["MaxWidth"] : LayoutParams.MatchParent,
							                                                     styles.ContainsKey("MaxHeight") && !styles.ContainsKey("Height") ? (int)styles["MaxHeight"] : LayoutParams.MatchParent);
						}
						else if(view is GridLayout || parentView is GridLayout)
						{
							view.LayoutParameters = new GridLayout.LayoutParams();
							((GridLayout.LayoutParams)view.LayoutParameters).Width = styles.ContainsKey("MaxWidth") && !styles.ContainsKey("Width") ? (int)styles["MaxWidth"] : LayoutParams.MatchParent;
							((GridLayout.LayoutParams)view.LayoutParameters).Height = styles.ContainsKey("MaxHeight") && !styles.ContainsKey("Height") ? (int)styles["MaxHeight"] : LayoutParams.MatchParent;
						}
						else
						{
							view.LayoutParameters = new LayoutParams(styles.ContainsKey("MaxWidth") && !styles.ContainsKey("Width") ? (int)styles["MaxWidth"] : LayoutParams.MatchParent,
							                                         styles.ContainsKey("MaxHeight") && !styles.ContainsKey("Height") ? (int)styles["MaxHeight"] : LayoutParams.MatchParent);	
						}
					}
					
					if(styles.ContainsKey("WidthPercent"))
					{
						// Creates TableRow params with zero width and a weight of WidthPercent /
						// 100, e.g. 25 gives 0.25, keeping the height read from the existing
						// LayoutParameters.
						view.LayoutParameters = new TableRow.LayoutParams(0, view.LayoutParameters.Height, (float)styles["WidthPercent"] / 100f);
					}
					
					if(styles.ContainsKey("MinWidth"))
						view.SetMinimumWidth((int)styles["MinWidth"]);
					
					if(styles.ContainsKey("MinHeight"))
						view.SetMinimumHeight((int)styles["MinHeight"]);
					
					if(parentView is LinearLayout)
					{
						// Positions become margins; a value of -1 leaves that margin as it was.
						if(styles.ContainsKey("Top") || styles.ContainsKey("Left") || styles.ContainsKey("Right") || styles.ContainsKey("Bottom"))
						{
							LinearLayout.LayoutParams layoutParams = null;
							
							// Existing params are copied so earlier size settings survive; without
							// any, a vertical parent gives MatchParent width and WrapContent
							// height, and a horizontal one the reverse.
							if(view.LayoutParameters != null)
								layoutParams = new LinearLayout.LayoutParams(view.LayoutParameters);	
							else
								layoutParams = new LinearLayout.LayoutParams(((LinearLayout)parentView).Orientation == Orientation.Vertical ? LayoutParams.MatchParent : LayoutParams.WrapContent,
							                                                 ((LinearLayout)parentView).Orientation == Orientation.Vertical ? LayoutParams.WrapContent : LayoutParams.MatchParent);
							
							if(styles.ContainsKey("Top") && (int)styles["Top"] != -1)
								layoutParams.TopMargin = (int)styles["Top"];
							
							if(styles.ContainsKey("Left") && (int)styles["Left"] != -1)
								layoutParams.LeftMargin = (int)styles["Left"];
							
							if(styles.ContainsKey("Right") && (int)styles["Right"] != -1)
								layoutParams.RightMargin = (int)styles["Right"];
							
							if(styles.ContainsKey("Bottom") && (int)styles["Bottom"] != -1)
								layoutParams.BottomMargin = (int)styles["Bottom"];
							
							view.LayoutParameters = layoutParams;
						}
					}
					else if(parentView is RelativeLayout || parentView is ScrollView)
					{
						if(styles.ContainsKey("Top") || styles.ContainsKey("Left") || styles.ContainsKey("Right") || styles.ContainsKey("Bottom"))
						{	
							// Setting both Left and Right stretches the width to MatchParent, and
							// both Top and Bottom stretch the height; otherwise the current size
							// is read from LayoutParameters.
							RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams((styles.ContainsKey("Left") && styles.ContainsKey("Right") ? LayoutParams.MatchParent : 
						                                                                                view.LayoutParameters.Width),
					                                                                                 (styles.ContainsKey("Top") && styles.ContainsKey("Bottom") ? LayoutParams.MatchParent : 
					                                                                                view.LayoutParameters.Height));
							
							if(styles.ContainsKey("Top") && (int)styles["Top"] != -1)
								layoutParams.TopMargin = (int)styles["Top"];
							
							if(styles.ContainsKey("Left") && (int)styles["Left"] != -1)
								layoutParams.LeftMargin = (int)styles["Left"];
							
							if(styles.ContainsKey("Right") && (int)styles["Right"] != -1)
								layoutParams.RightMargin = (int)styles["Right"];
							
							if(styles.ContainsKey("Bottom") && (int)styles["Bottom"] != -1)
								layoutParams.BottomMargin = (int)styles["Bottom"];
							
							// A single vertical or horizontal position also pins the view to that
							// parent edge, e.g. Top: 10 alone gives TopMargin 10 plus
							// AlignParentTop.
							if(styles.ContainsKey("Top") && !styles.ContainsKey("Bottom"))
								layoutParams.AddRule(LayoutRules.AlignParentTop);
							else if(styles.ContainsKey("Bottom") && !styles.ContainsKey("Top"))
								layoutParams.AddRule(LayoutRules.AlignParentBottom);
							
							if(styles.ContainsKey("Left") && !styles.ContainsKey("Right"))
								layoutParams.AddRule(LayoutRules.AlignParentLeft);
							else if(styles.ContainsKey("Right") && !styles.ContainsKey("Left"))
								layoutParams.AddRule(LayoutRules.AlignParentRight);
							
							view.LayoutParameters = layoutParams;
						}
					}
					else if(parentView is GridLayout)
					{
						if(styles.ContainsKey("Top") || styles.ContainsKey("Left") || styles.ContainsKey("Right") || styles.ContainsKey("Bottom"))
						{
							// GridLayout params are copied from the current ones so only the
							// margins change.
							GridLayout.LayoutParams layoutParams = new GridLayout.LayoutParams(view.LayoutParameters);
							
							if(styles.ContainsKey("Top") && (int)styles["Top"] != -1)
								layoutParams.TopMargin = (int)styles["Top"];
							
							if(styles.ContainsKey("Left") && (int)styles["Left"] != -1)
								layoutParams.LeftMargin = (int)styles["Left"];
							
							if(styles.ContainsKey("Right") && (int)styles["Right"] != -1)
								layoutParams.RightMargin = (int)styles["Right"];
							
							if(styles.ContainsKey("Bottom") && (int)styles["Bottom"] != -1)
								layoutParams.BottomMargin = (int)styles["Bottom"];
							
							view.LayoutParameters = layoutParams;
						}
					}
					
					// Alignment applies only when no Left or Right position is set, and it adds a
					// rule to the RelativeLayout params. The default is AlignParentLeft; "center"
					// and "right" map as shown.
					if(parentView is RelativeLayout && styles.ContainsKey("HorizontalAlignment"))
					{	
						if(!styles.ContainsKey("Left") || styles["Left"] == null)
						{
							if(!styles.ContainsKey("Right") || styles["Right"] == null)
							{
								LayoutRules alignment = LayoutRules.AlignParentLeft;
								if(((string)styles["HorizontalAlignment"]).ToUpper() == "CENTER")
									alignment = LayoutRules.CenterHorizontal;
								else if(((string)styles["HorizontalAlignment"]).ToUpper() == "RIGHT")
									alignment = LayoutRules.AlignParentRight;
								
								((RelativeLayout.LayoutParams)view.LayoutParameters).AddRule(alignment);
							}
						}
					}
					
					// With neither Top nor Bottom set, AlignParentTop is the default, MIDDLE gives
					// CenterVertical and BOTTOM gives AlignParentBottom.
					if(parentView is RelativeLayout && styles.ContainsKey("VerticalAlignment"))
					{
						if(!styles.ContainsKey("Top") || styles["Top"] == null)
						{
							if(!styles.ContainsKey("Bottom") || styles["Bottom"] == null)
							{
								LayoutRules alignment = LayoutRules.AlignParentTop;
								if(((string)styles["VerticalAlignment"]).ToUpper() == "MIDDLE")
									alignment = LayoutRules.CenterVertical;
								else if(((string)styles["VerticalAlignment"]).ToUpper() == "BOTTOM")
									alignment = LayoutRules.AlignParentBottom;
								
								((RelativeLayout.LayoutParams)view.LayoutParameters).AddRule(alignment);
							}
						}
					}
					
					// A rounded or bordered background is built only when a border width or any
					// radius is at least 1; the GradientDrawable replaces any background set above
					// and is filled with BackgroundColor when present.
					if((styles.ContainsKey("BorderWidth") && (int)styles["BorderWidth"] >= 1) 
            			|| (styles.ContainsKey("BorderRadius") && (int)styles["BorderRadius"] >= 1)
						|| (styles.ContainsKey("BorderRadiusNW") && (int)styles["BorderRadiusNW"] >= 1)
					    || (styles.ContainsKey("BorderRadiusNE") && (int)styles["BorderRadiusNE"] >= 1)
					    || (styles.ContainsKey("BorderRadiusSE") && (int)styles["BorderRadiusSE"] >= 1)
					   	|| (styles.ContainsKey("BorderRadiusSW") && (int)styles["BorderRadiusSW"] >= 1))
					{
						GradientDrawable drawable = new GradientDrawable();
      					drawable.SetShape(ShapeType.Rectangle);
						
						if(styles.ContainsKey("BackgroundColor"))
      						drawable.SetColor((int)((Color)styles["BackgroundColor"]));
      
						// A uniform BorderRadius takes priority over the per-corner keys.
						if(styles.ContainsKey("BorderRadius") && (int)styles["BorderRadius"] >= 1)
						{
							drawable.SetCornerRadius((int)styles["BorderRadius"]);
						}
						else if((styles.ContainsKey("BorderRadiusNW") && (int)styles["BorderRadiusNW"] >= 1)
						        || (styles.ContainsKey("BorderRadiusNE") && (int)styles["BorderRadiusNE"] >= 1)
						        || (styles.ContainsKey("BorderRadiusSE") && (int)styles["BorderRadiusSE"] >= 1)
						        || (styles.ContainsKey("BorderRadiusSW") && (int)styles["BorderRadiusSW"] >= 1))
						{						
							// Android orders corner radii as x,y pairs for top-left, top-right,
							// bottom-right and bottom-left, which here are NW, NE, SE and SW;
							// unset corners stay 0, so only BorderRadiusNW 8 gives
							// {8,8,0,0,0,0,0,0}.
							float[] radii = new float[8];
							{							
								if(styles.ContainsKey("BorderRadiusNW") && (int)styles["BorderRadiusNW"] >= 1)
								{
									radii[0] = (int)styles["BorderRadiusNW"];
									radii[1] = (int)styles["BorderRadiusNW"];
								}
								
								if(styles.ContainsKey("BorderRadiusNE") && (int)styles["BorderRadiusNE"] >= 1)
								{
									radii[2] = (int)styles["BorderRadiusNE"];
									radii[3] = (int)styles["BorderRadiusNE"];
								}
								
								if(styles.ContainsKey("BorderRadiusSE") && (int)styles["BorderRadiusSE"] >= 1)
								{
									radii[4] = (int)styles["BorderRadiusSE"];
									radii[5] = (int)styles["BorderRadiusSE"];
								}
								
								if(styles.ContainsKey("BorderRadiusSW") && (int)styles["BorderRadiusSW"] >= 1)
								{
									radii[6] = (int)styles["BorderRadiusSW"];
									radii[7] = (int)styles["BorderRadiusSW"];
								}
							}
							drawable.SetCornerRadii(radii);
						}
							
						// The stroke color falls back from BorderColor to BackgroundColor to
						// black.
						if(styles.ContainsKey("BorderWidth") && (int)styles["BorderWidth"] >= 1)
						{
							if(styles.ContainsKey("BorderColor"))
								drawable.SetStroke((int)styles["BorderWidth"], (Color)styles["BorderColor"]);
							else if (styles.ContainsKey("BackgroundColor"))
								drawable.SetStroke((int)styles["BorderWidth"], (Color)styles["BackgroundColor"]);
							else
								drawable.SetStroke((int)styles["BorderWidth"], Color.Black);					
						}
						
      					view.SetBackgroundDrawable(drawable);
					}
					#endregion
				}
				catch (Exception) {}
			}
			
			// The merged table is returned even when applying stopped early on an exception.
			return styles;
		}
		#endregion
	}
}
