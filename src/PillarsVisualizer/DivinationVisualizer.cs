/*
 * Turns divination results into HTML pages: single hexagrams, yearly and daily cycles, pre- and
 * later-heaven hexagrams, and a full four-pillars summary. Each page is written to a new temp
 * file, and the file's path is returned. Every public visualization method loads an HTML template
 * embedded in the assembly and replaces bracketed placeholders. The values come from hexagram text
 * in an embedded translations XML and from image paths under the application's img folder.
 * Optional blocks marked by begin/end HTML comments are cut out with DeleteSection. When enabled,
 * card images unpacked from an embedded zip are spliced in. GetHexagramText is the shared text
 * source, and MakeHexagramImage and MakeRangeInYears are the shared editing steps;
 * MakeRangeInYears passes a subcycle counter between calls, so their order matters.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using IntelliProtectorService.attributes;
using FourPillarsOfWisdom;
using HoMapLoMap;
using TempFiles;
using ICSharpCode.SharpZipLib.Zip;

namespace PillarsVisualizer
{
	/// <summary>
	/// The class is responsible for getting formatted representation of
	/// FourPillarsOfWisdom data with help of html templates placed in embedded resources.
	/// </summary>
	public class DivinationVisualizer
	{
		/// <summary>
		/// Name of the translation that always supplies the keynote, yearly and daily line texts on
		/// cycle pages, whatever translation the constructor received. Comparing it with
		/// m_UsingTranslationName avoids reading the same translation twice.
		/// </summary>
		private const string m_SherillTranslationName = "Sherill Translation";
		/// <summary>
		/// Chosen translation, matched exactly against the name attribute of the translation
		/// elements in the translations XML.
		/// </summary>
		private string m_UsingTranslationName;
		/// <summary>
		/// Manifest resource name of the translations XML, built from the shared resource module
		/// name.
		/// </summary>
		private string m_TranslationsResourceName;
		/// <summary>
		/// Folder of the line images. Every template's [images_path] placeholder is replaced with
		/// this folder.
		/// </summary>
		private string m_ImagesPath;
		/// <summary>
		/// Plain and control line image paths. MakeHexagramImage chooses among these four for each
		/// line.
		/// </summary>
		private string m_SolidLinePath;
		private string m_BrokenLinePath;
		private string m_SolidControlLinePath;
		private string m_BrokenControlLinePath;
		/// <summary>
		/// Paths of the selected-line images, built from the same folder as the others.
		/// </summary>
		private string m_SolidSelectedLinePath;
		private string m_BrokenSelectedLinePath;
		/// <summary>
		/// Startup folder as passed in; the image folder is derived from it.
		/// </summary>
		private string m_ApplicationStartupPath;
		/// <summary>
		/// When true, each page gets a block of card images from every deck that has a card for the
		/// hexagram.
		/// </summary>
		private bool m_ShowIChingCards;
		/// <summary>
		/// Translation node cache, filled lazily and read only by GetHexagramName. Every other
		/// method looks the node up again through GetUsingTranslationNode.
		/// </summary>
		private XmlNode m_UsingTranslationNode;

		/// <summary>
		/// Th constructor.
		/// </summary>
		[Encrypt]
		public DivinationVisualizer(string ichingTranslation, string applicationStartupPath, bool showIChingCards)
		{
			// Only stores settings and builds paths; no resource or file is read here. For
			// example, the startup path C:\App gives m_ImagesPath C:\App\img and m_SolidLinePath
			// C:\App\img\solid_line.jpg.
			m_UsingTranslationName = ichingTranslation;
			m_TranslationsResourceName = ResourceNames.ResourceModuleName + @".IChingTranslations.xml";
			m_ApplicationStartupPath = applicationStartupPath;
			m_ImagesPath = Path.Combine(applicationStartupPath, "img");
			m_SolidLinePath = Path.Combine(m_ImagesPath, "solid_line.jpg");
			m_BrokenLinePath = Path.Combine(m_ImagesPath, "broken_line.jpg");
			m_SolidControlLinePath = Path.Combine(m_ImagesPath, "solid_line_control.jpg");
			m_BrokenControlLinePath = Path.Combine(m_ImagesPath, "broken_line_control.jpg");
			m_SolidSelectedLinePath = Path.Combine(m_ImagesPath, "solid_line_selected.jpg");
			m_BrokenSelectedLinePath = Path.Combine(m_ImagesPath, "broken_line_selected.jpg");
			m_ShowIChingCards = showIChingCards;
		}

		/// <summary>
		/// Returns names of all availble I Ching translations.
		/// </summary>
		/// <returns>Translation names array list.</returns>
		[Encrypt]
		public static ArrayList GetAllAvailableTranslations()
		{
			// Static, so callers can list translation names before choosing one to pass to the
			// constructor.
			ArrayList availableTranslations = new ArrayList();
			string translationsResourceName = ResourceNames.ResourceModuleName + @".IChingTranslations.xml";
			XmlDocument xmlDoc = new XmlDocument();
			// The stream is disposed right after loading; the XmlDocument keeps all data in memory
			// afterwards.
			using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(translationsResourceName))
			{
				xmlDoc.Load(resourceStream);
			}
			// Collects the name attribute of every translation element, in document order, without
			// removing duplicates.
			foreach(XmlNode translation in xmlDoc.GetElementsByTagName("translation"))
			{
				availableTranslations.Add(translation.Attributes["name"].Value);
			}
			return availableTranslations;
		}

		/// <summary>
		/// Gets a name of the hexagram using the current translation.
		/// </summary>
		/// <param name="hexagram">Hexagram.</param>
		/// <returns>Text visualization of the hexagram.</returns>
		[Encrypt]
		public string GetHexagramName(Hexagram hexagram)
		{
			// Loads the translation node on the first call and reuses it afterwards. If no
			// translation matches, the cache stays null, the lookup repeats on each call, and
			// FindChildNode returns null for the null parent.
			if (m_UsingTranslationNode == null)
			{
				m_UsingTranslationNode = GetUsingTranslationNode(m_UsingTranslationName);
			}

			// Finds the hexagram element whose number attribute equals the hexagram number as a
			// decimal string, e.g. "12" for hexagram 12.
			XmlNode hexagramNode = FindChildNode(m_UsingTranslationNode, "hexagram", "number", hexagram.HexagramNumber.ToString());
			return hexagramNode.Attributes["name"].InnerText;
		}

		/// <summary>
		/// Reads the yearly-cycle HTML template from the embedded resources into one string. Each
		/// call returns a fresh copy for the caller to edit.
		/// </summary>
		[Encrypt]
		private string GetYearlyCycleTemplate()
		{
			string htmlTemplateResourceName = ResourceNames.ResourceModuleName + @".HexagramTemplates.YearlyCycleTemplate.html";
			using (StreamReader htmlTemplateReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(htmlTemplateResourceName)))
			{
				return htmlTemplateReader.ReadToEnd();
			}
		}

		/// <summary>
		/// Gets formatted representation of a hexagram for which the visualization is not
		/// associated with certain event (not ideal hexagram for the day, not hexagram
		/// for the yearly cycle).
		/// </summary>
		/// <param name="hexagramNumber">Hexagram to visualize.</param>
		/// <param name="tempFileCollection">Temp file collection that receives the generated files.</param>
		/// <returns>Name of the file with text visualization of the hexagram.</returns>
		[Encrypt]
		public string GetVisualization(int hexagramNumber, ref TempFileCollectionExtended tempFileCollection)
		{
			// The hexagram is built from its number alone and filled with displayControlLine
			// false. The control-line placeholders are therefore not replaced, no aphorism is
			// highlighted, and every line gets a plain image.
			Hexagram hexagram = new Hexagram(hexagramNumber);
			string visualization = FillHexagramTemplate(@"HexagramTemplates.HexagramTemplate.html", hexagram, false);
			if (m_ShowIChingCards)
			{
				// Card markup goes right after the <!--i_ching_cards--> marker. The card images
				// are written to temp files in the same collection that receives the page.
				InjectIChingCardImage(hexagram, ref visualization, ref tempFileCollection);
			}
			// Returns the path of the HTML temp file, not the HTML itself.
			return SaveVisualizationToTempFile(visualization, ref tempFileCollection);
		}

		/// <summary>
		/// Gets formatted representation of a yearly cycle hexagram.
		/// </summary>
		/// <param name="yearlyCycle">Yearly cycle to visualize.</param>
		/// <param name="tempFileCollection">Temp file collection that receives the generated files.</param>
		/// <returns>Name of the file with text visualization of the hexagram.</returns>
		[Encrypt]
		public string GetVisualization(YearlyCycle yearlyCycle, ref TempFileCollectionExtended tempFileCollection)
		{
			// Text in the chosen translation supplies the name, the trigram descriptions, the
			// judgment, the image and the control-line aphorism and comment.
			HexagramText yearlyCycleHexagram = GetHexagramText(yearlyCycle.m_YearlyCycleHexagram, m_UsingTranslationName);
			// fill yearly cycle template
			string yearlyCycleTemplate = GetYearlyCycleTemplate();
			// Image paths are substituted before the other placeholders. Line images added later
			// by MakeHexagramImage are full paths and need no further substitution.
			ReplaceImagesPath(ref yearlyCycleTemplate);
			// substitute parameters
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[year]", yearlyCycle.m_AstrologicalYear.ToString());
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[hexagram_number]", yearlyCycle.m_YearlyCycleHexagram.HexagramNumber.ToString());
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[hexagram_name]", yearlyCycleHexagram.m_HexagramName);
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[above]", yearlyCycleHexagram.m_Above);
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[below]", yearlyCycleHexagram.m_Below);
			// true marks the control line with the control-line images on the yearly page.
			MakeHexagramImage(yearlyCycle.m_YearlyCycleHexagram, ref yearlyCycleTemplate, "[hexagram_line_", "_img]", true);

			// prepare text
			HexagramText sherillYearlyCycleHexagram = yearlyCycleHexagram;
			// Keynote and yearly texts are read from the reference translation. When that is
			// already the chosen one, the text read above is reused instead of loading the XML
			// again.
			if (m_UsingTranslationName != m_SherillTranslationName)
			{
				sherillYearlyCycleHexagram = GetHexagramText(yearlyCycle.m_YearlyCycleHexagram, m_SherillTranslationName);
			}
			// These properties return an empty string when the control line is outside 1–6, e.g. 0
			// when reading it threw inside GetHexagramText.
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[hexagram_keynote]", sherillYearlyCycleHexagram.ControlLineKeynote);
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[hexagram_yearly]", sherillYearlyCycleHexagram.ControlLineYearly);

			// Each call either removes its optional section or fills its placeholders, depending
			// on how much of that text the translation has.
			InjectYearlyCycleJudgment(yearlyCycleHexagram, ref yearlyCycleTemplate);
			InjectYearlyCycleImage(yearlyCycleHexagram, ref yearlyCycleTemplate);

			// showing line number and aphorism
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[controlline]", yearlyCycle.m_YearlyCycleHexagram.ControlLineNumber.ToString());
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[controlline_aphorism]", yearlyCycleHexagram.ControlLineAphorism);
			yearlyCycleTemplate = yearlyCycleTemplate.Replace("[controlline_comment]", yearlyCycleHexagram.ControlLineComment);

			// Cards are added last, after all placeholders are filled.
			if (m_ShowIChingCards)
			{
				InjectIChingCardImage(yearlyCycle.m_YearlyCycleHexagram, ref yearlyCycleTemplate, ref tempFileCollection);
			}
			// save completed html visualization to temp file
			return SaveVisualizationToTempFile(yearlyCycleTemplate, ref tempFileCollection);
		}

		/// <summary>
		/// Removes the image_section block when both image texts are empty strings, meaning an
		/// image element exists with neither child. It also removes it when both are null, meaning
		/// the element is absent, since GetHexagramText then never assigns them. Otherwise the
		/// placeholders are filled.
		/// </summary>
		[Encrypt]
		private void InjectYearlyCycleImage(HexagramText yearlyCycleHexagramText, ref string yearlyCycleTemplate)
		{
			if (yearlyCycleHexagramText.m_ImageAphorism == String.Empty
				&& yearlyCycleHexagramText.m_ImageComment == String.Empty)
			{
				// the image tag is not present, delete image section in template
				yearlyCycleTemplate = DeleteSection(yearlyCycleTemplate, "image_section");
			}
			else
			{
				// image exists, insert it
				if (yearlyCycleHexagramText.m_ImageAphorism == null
					&& yearlyCycleHexagramText.m_ImageComment == null)
				{
					// the image tag is not present, delete image section in template
					yearlyCycleTemplate = DeleteSection(yearlyCycleTemplate, "image_section");
				}
				else
				{
					// When only one text is null, String.Replace with a null new value removes the
					// placeholder, so that half of the section appears empty.
					yearlyCycleTemplate = yearlyCycleTemplate.Replace("[image_aphorism]", yearlyCycleHexagramText.m_ImageAphorism);
					yearlyCycleTemplate = yearlyCycleTemplate.Replace("[image_comment]", yearlyCycleHexagramText.m_ImageComment);
				}
			}
		}

		/// <summary>
		/// Same rule as the image section: both empty or both null removes judgment_section. Here a
		/// single null is mapped explicitly to an empty string.
		/// </summary>
		[Encrypt]
		private void InjectYearlyCycleJudgment(HexagramText yearlyCycleHexagramText, ref string yearlyCycleTemplate)
		{
			if (yearlyCycleHexagramText.m_JudgmentAphorism == String.Empty
				&& yearlyCycleHexagramText.m_JudgmentComment == String.Empty)
			{
				// the judgment tag is not present, delete judgment section in template
				yearlyCycleTemplate = DeleteSection(yearlyCycleTemplate, "judgment_section");
			}
			else
			{
				// judgment exists, insert it
				if (yearlyCycleHexagramText.m_JudgmentAphorism == null
					&& yearlyCycleHexagramText.m_JudgmentComment == null)
				{
					// the judgment tag is not present, delete judgment section in template
					yearlyCycleTemplate = DeleteSection(yearlyCycleTemplate, "judgment_section");
				}
				else
				{
					yearlyCycleTemplate = yearlyCycleTemplate.Replace("[judgment_aphorism]", yearlyCycleHexagramText.m_JudgmentAphorism != null ? yearlyCycleHexagramText.m_JudgmentAphorism : string.Empty);
					yearlyCycleTemplate = yearlyCycleTemplate.Replace("[judgment_comment]", yearlyCycleHexagramText.m_JudgmentComment != null ? yearlyCycleHexagramText.m_JudgmentComment : string.Empty);
				}
			}
		}

		/// <summary>
		/// Gets formatted representation of a daily cycle hexagrams.
		/// </summary>
		/// <param name="dailyCycle">Daily cycle.</param>
		/// <param name="tempFileCollection">Temp file collection that receives the generated files.</param>
		/// <returns>Name of the file with text visualization of the hexagram.</returns>
		public string GetVisualization(DailyCycle dailyCycle, ref TempFileCollectionExtended tempFileCollection)
		{
			// Delegates with the cycle's first date as the concrete date.
			return GetVisualization(dailyCycle, dailyCycle.Begin, ref tempFileCollection);
		}

		/// <summary>
		/// Reads the daily-cycle HTML template from the embedded resources as a fresh string.
		/// </summary>
		[Encrypt]
		private string GetDailyCycleTemplate()
		{
			string htmlTemplateResourceName = ResourceNames.ResourceModuleName + @".HexagramTemplates.DailyCycleTemplate.html";
			using (StreamReader htmlTemplateReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(htmlTemplateResourceName)))
			{
				return htmlTemplateReader.ReadToEnd();
			}
		}

		/// <summary>
		/// Gets formatted representation of a daily cycle hexagrams.
		/// </summary>
		/// <param name="dailyCycle">Daily cycle.</param>
		/// <param name="concreteDate">Date that picked the daily cycle. The page is kept for the whole cycle, so today, not this date, is the day highlighted.</param>
		/// <param name="tempFileCollection">Temp file collection that receives the generated files.</param>
		/// <returns>Name of the file with text visualization of the hexagram.</returns>
		[Encrypt]
		public string GetVisualization(DailyCycle dailyCycle, DateTime concreteDate, ref TempFileCollectionExtended tempFileCollection)
		{
			// Name, trigram descriptions, judgment and image texts come from the chosen
			// translation.
			HexagramText dailyCycleHexagram = GetHexagramText(dailyCycle.m_DailyCycleHexagram, m_UsingTranslationName);
			// fill daily cycle template
			string dailyCycleTemplate = GetDailyCycleTemplate();
			ReplaceImagesPath(ref dailyCycleTemplate);
			// substitute parameters
			dailyCycleTemplate = dailyCycleTemplate.Replace("[daily_cycle_begin]", dailyCycle.Begin.Date.ToShortDateString());
			dailyCycleTemplate = dailyCycleTemplate.Replace("[daily_cycle_end]", dailyCycle.End.Date.ToShortDateString());
			dailyCycleTemplate = dailyCycleTemplate.Replace("[hexagram_number]", dailyCycle.m_DailyCycleHexagram.HexagramNumber.ToString());
			dailyCycleTemplate = dailyCycleTemplate.Replace("[hexagram_name]", dailyCycleHexagram.m_HexagramName);
			dailyCycleTemplate = dailyCycleTemplate.Replace("[above]", dailyCycleHexagram.m_Above);
			dailyCycleTemplate = dailyCycleTemplate.Replace("[below]", dailyCycleHexagram.m_Below);
			// false: on the daily page the control line is drawn with the plain images.
			MakeHexagramImage(dailyCycle.m_DailyCycleHexagram, ref dailyCycleTemplate, "[hexagram_line_", "_img]", false);
			// hexagram lines
			HexagramText sherillDailyCycleHexagram = dailyCycleHexagram;
			// Daily line texts are always taken from the reference translation, reusing the text
			// already read when it is the chosen one.
			if (m_UsingTranslationName != m_SherillTranslationName)
			{
				sherillDailyCycleHexagram = GetHexagramText(dailyCycle.m_DailyCycleHexagram, m_SherillTranslationName);
			}

			// Daily placeholders are HTML comments, so any left unfilled stay invisible in the
			// browser.
			string prefix = @"<!--[hexagram_line_";
			string middleStaticDate = @"_date]-->";
			string middleStaticText = @"_dailytext]-->";
			foreach (DailyCycleDate day in dailyCycle)
			{
				string specificTemplateDate = prefix + day.m_DailyCycleHexagramLineNumber + middleStaticDate;
				string specificTemplateText = prefix + day.m_DailyCycleHexagramLineNumber + middleStaticText;
				// The long date is followed by the English name of the DayOfWeek value, e.g.
				// "Monday".
				string renderedDate = day.m_DailyCycleDateTime.ToLongDateString() + " " + day.m_DailyCycleDateTime.DayOfWeek.ToString();
				string renderedDailyText = sherillDailyCycleHexagram.m_OneLineDaily[day.m_DailyCycleHexagramLineNumber - 1];
				// The comparison uses the system's current date, not the date passed in. The
				// matching day's date gets ". Today." appended, and both its date and text are
				// wrapped in red.
				if (DateTime.Today.Date == day.m_DailyCycleDateTime.Date)
				{
					renderedDate = "<font color=\"red\">" + renderedDate + ". Today.</font>";
					renderedDailyText = "<font color=\"red\">" + renderedDailyText + "</font>";
				}
				dailyCycleTemplate = dailyCycleTemplate.Replace(specificTemplateDate, renderedDate);
				dailyCycleTemplate = dailyCycleTemplate.Replace(specificTemplateText, renderedDailyText);
			}

			// Judgment and image sections follow the same presence rules as on the yearly page.
			InjectDailyCycleJudgment(dailyCycleHexagram, ref dailyCycleTemplate);
			InjectDailyCycleImage(dailyCycleHexagram, ref dailyCycleTemplate);

			if (m_ShowIChingCards)
			{
				InjectIChingCardImage(dailyCycle.m_DailyCycleHexagram, ref dailyCycleTemplate, ref tempFileCollection);
			}
			// save completed html visualization to temp file
			return SaveVisualizationToTempFile(dailyCycleTemplate, ref tempFileCollection);
		}

		/// <summary>
		/// Same rule as the yearly image section: both empty or both null removes image_section.
		/// Here a single null is replaced with an empty string explicitly.
		/// </summary>
		[Encrypt]
		private void InjectDailyCycleImage(HexagramText dailyCycleHexagramText, ref string dailyCycleTemplate)
		{
			if (dailyCycleHexagramText.m_ImageAphorism == String.Empty
				&& dailyCycleHexagramText.m_ImageComment == String.Empty)
			{
				// the image tag is not present, delete image section in template
				dailyCycleTemplate = DeleteSection(dailyCycleTemplate, @"image_section");
			}
			else
			{
				// image exists, insert it
				if (dailyCycleHexagramText.m_ImageAphorism == null
					&& dailyCycleHexagramText.m_ImageComment == null)
				{
					// the image tag is not present, delete image section in template
					dailyCycleTemplate = DeleteSection(dailyCycleTemplate, @"image_section");
				}
				else
				{
					dailyCycleTemplate = dailyCycleTemplate.Replace("[image_aphorism]", dailyCycleHexagramText.m_ImageAphorism != null ? dailyCycleHexagramText.m_ImageAphorism : string.Empty);
					dailyCycleTemplate = dailyCycleTemplate.Replace("[image_comment]", dailyCycleHexagramText.m_ImageComment != null ? dailyCycleHexagramText.m_ImageComment : string.Empty);
				}
			}
		}

		/// <summary>
		/// Same removal rule for judgment_section, with a single null mapped to an empty string.
		/// </summary>
		[Encrypt]
		private void InjectDailyCycleJudgment(HexagramText dailyCycleHexagramText, ref string dailyCycleTemplate)
		{
			if (dailyCycleHexagramText.m_JudgmentAphorism == String.Empty
				&& dailyCycleHexagramText.m_JudgmentComment == String.Empty)
			{
				// the judgment tag is not present, delete judgment section in template
				dailyCycleTemplate = DeleteSection(dailyCycleTemplate, @"judgment_section");
			}
			else
			{
				// judgment exists, insert it
				if (dailyCycleHexagramText.m_JudgmentAphorism == null
					&& dailyCycleHexagramText.m_JudgmentComment == null)
				{
					// the judgment tag is not present, delete judgment section in template
					dailyCycleTemplate = DeleteSection(dailyCycleTemplate, @"judgment_section");
				}
				else
				{
					dailyCycleTemplate = dailyCycleTemplate.Replace("[judgment_aphorism]", dailyCycleHexagramText.m_JudgmentAphorism != null ? dailyCycleHexagramText.m_JudgmentAphorism : string.Empty);
					dailyCycleTemplate = dailyCycleTemplate.Replace("[judgment_comment]", dailyCycleHexagramText.m_JudgmentComment != null ? dailyCycleHexagramText.m_JudgmentComment : string.Empty);
				}
			}
		}

		/// <summary>
		/// Reads the four-pillars HTML template from the embedded resources as a fresh string.
		/// </summary>
		[Encrypt]
		private string GetFourPillarsTemplate()
		{
			string htmlTemplateResourceName = ResourceNames.ResourceModuleName + @".HexagramTemplates.FourPillarsTemplate.html";
			using (StreamReader htmlTemplateReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(htmlTemplateResourceName)))
			{
				return htmlTemplateReader.ReadToEnd();
			}
		}

		/// <summary>
		/// Gets formatted representation of all data received via FourPillarsOfWisdom for a particular person.
		/// </summary>
		/// <param name="divinationData">Bazi subjects identification and personal data.</param>
		/// <param name="divinationResult">Divination data.</param>
		/// <param name="tempFileCollection">Temp file collection that receives the generated files.</param>
		/// <returns>Name of the file with text visualization of divination data.</returns>
		[Encrypt]
		public string GetFourPillarsVisualization(PillarsDataStorage.DivinationData divinationData, HoMapLoMapDivination divinationResult, ref TempFileCollectionExtended tempFileCollection)
		{
			// Starts empty; FillFourPillarsTemplate replaces the whole value with the loaded
			// template.
			string fourPillarsVisualization = String.Empty;
			FillFourPillarsTemplate(divinationData, divinationResult, ref fourPillarsVisualization);

			// Statistics must come after filling, because the [hexstat] placeholder exists only in
			// the loaded template.
			InsertHexagramStatistics(divinationResult, ref fourPillarsVisualization);
			
            // No card images are added to this page, whatever m_ShowIChingCards says.
            return SaveVisualizationToTempFile(fourPillarsVisualization, ref tempFileCollection);
		}

		/// <summary>
		/// Fills the FourPillars html template.
		/// </summary>
		/// <param name="divinationData">Bazi subjects identification and personal data.</param>
		/// <param name="divinationResult">Divination data.</param>
		/// <param name="visualization">Representation of Four Pillars divination.</param>
		[Encrypt]
		private void FillFourPillarsTemplate(PillarsDataStorage.DivinationData divinationData, HoMapLoMapDivination divinationResult, ref string visualization)
		{
			// The template is loaded first. Only the two hexagram names are read from the chosen
			// translation; everything else comes from the divination objects.
			visualization = GetFourPillarsTemplate();
			string preHeavenHexagramName = GetHexagramText(divinationResult.PreHeavenHexagram, m_UsingTranslationName).m_HexagramName;
			string laterHeavenHexagramName = GetHexagramText(divinationResult.LaterHeavenHexagram, m_UsingTranslationName).m_HexagramName;
			// Image paths are substituted before any other placeholder.
			ReplaceImagesPath(ref visualization);
			visualization = visualization.Replace("[pre_heaven_hexagram_number]", divinationResult.PreHeavenHexagram.HexagramNumber.ToString());
			visualization = visualization.Replace("[pre_heaven_hexagram_name]", preHeavenHexagramName);
			visualization = visualization.Replace("[later_heaven_hexagram_number]", divinationResult.LaterHeavenHexagram.HexagramNumber.ToString());
			visualization = visualization.Replace("[later_heaven_hexagram_name]", laterHeavenHexagramName);
			// Control-line numbers of both hexagrams appear as plain numbers.
			visualization = visualization.Replace("[pre_heaven_control_line_number]", divinationResult.PreHeavenHexagram.ControlLineNumber.ToString());
			visualization = visualization.Replace("[later_heaven_control_line_number]", divinationResult.LaterHeavenHexagram.ControlLineNumber.ToString());

			// Personal data is inserted as stored, without HTML escaping.
			visualization = visualization.Replace("[divination_name]", divinationData.m_DivinationName);
			// First and last names are joined by a single space.
			visualization = visualization.Replace("[user_name]", divinationData.m_FirstName + " " + divinationData.m_LastName);
			// Date and time of birth both come from TimeOfBirth, in the current culture's short
			// formats.
			visualization = visualization.Replace("[date_of_birth]", divinationData.m_UserData.TimeOfBirth.ToShortDateString());
			visualization = visualization.Replace("[place]", divinationData.m_Place);
			visualization = visualization.Replace("[country]", divinationData.m_Country);
			visualization = visualization.Replace("[timezone]", divinationData.m_UserData.TimeZoneName);
			visualization = visualization.Replace("[time_of_birth]", divinationData.m_UserData.TimeOfBirth.ToShortTimeString());
			// Longitude is stored in degrees and minutes, latitude only as its hemisphere.
			string latitude = divinationData.m_UserData.LongitudeDegrees.ToString() + @"&deg; "
								 + divinationData.m_UserData.LongitudeMinutes.ToString() + "' "
								 + (divinationData.m_UserData.LongitudeHemisphere == UserData.Longitude.Eastern ? "E " : "W ")
								 + (divinationData.m_UserData.LatitudeHemisphere == UserData.Latitude.Nothern ? "N" : "S");
			// Example: 30 degrees, 15 minutes, Eastern, Nothern gives "30&deg; 15' E N". The
			// placeholder is spelled [coordiates] and must match the template exactly.
			visualization = visualization.Replace("[coordiates]", latitude);
			// Polarity and leap-year labels come from the divination result's own tests on the
			// astrological year.
			string yearPolarity = divinationResult.IsPositiveYear(divinationResult.AstrologicalYear) ? "Positive" : "Negative";
			visualization = visualization.Replace("[year_polarity]", yearPolarity);
			string leapYearIndication = divinationResult.IsLeapYear(divinationResult.AstrologicalYear) ? "Leap Year" : "Common Year";
			visualization = visualization.Replace("[leap_year]", leapYearIndication);
			// Every "Subcycle" in the enum name gets a space in front of it, e.g. a value named
			// XSubcycle is shown as "X Subcycle".
			string astrologicalYearSubcycleText = divinationResult.AstrologicalYearSubcycle.ToString();
			astrologicalYearSubcycleText = astrologicalYearSubcycleText.Replace("Subcycle", " Subcycle");
			visualization = visualization.Replace("[chinese_month]", divinationResult.ChineseMonth.ChineseMonthNumber.ToString());
			visualization = visualization.Replace("[chinese_season]", divinationResult.ChineseMonth.ChineseSeasonName);
			visualization = visualization.Replace("[sexagenary_subcycle]", astrologicalYearSubcycleText);
			// These values are shown through their types' ToString, so their formatting is decided
			// by those types.
			visualization = visualization.Replace("[true_local_time]", divinationResult.TrueLocalTimeOfBirth.ToString());
			visualization = visualization.Replace("[astrological_year]", divinationResult.AstrologicalYear.ToString());
			visualization = visualization.Replace("[yearly_pillar]", divinationResult.YearlyPillar.ToString());
			visualization = visualization.Replace("[monthly_pillar]", divinationResult.MonthlyPillar.ToString());
			visualization = visualization.Replace("[daily_pillar]", divinationResult.DailyPillar.ToString());
			visualization = visualization.Replace("[hourly_pillar]", divinationResult.HourlyPillar.ToString());
			visualization = visualization.Replace("[heavenly_number]", divinationResult.HeavenlyNumber.ToString());
			visualization = visualization.Replace("[earthly_number]", divinationResult.EarthlyNumber.ToString());
			// The calculator returns both percentages through ref parameters; e.g. 40 and 60 give
			// "40% Yin, 60% Yang".
			int yinPercent = 0;
			int yangPercent = 0;
			AuspiciousnessCalculator preHeavenauspiciousnessCalculator = new AuspiciousnessCalculator(divinationResult.PreHeavenHexagram);
			preHeavenauspiciousnessCalculator.CalculateYinYangProportion(divinationResult.HeavenlyNumber, divinationResult.EarthlyNumber, ref yinPercent, ref yangPercent);
			visualization = visualization.Replace("[yin_yang_proportion]", yinPercent.ToString() + "% Yin, " + yangPercent.ToString() + "% Yang");

			// Both hexagrams are drawn with control-line marking; different prefixes keep their
			// placeholders apart.
			MakeHexagramImage(divinationResult.PreHeavenHexagram, ref visualization, "[pre_heaven_hexagram_line_", "_img]", true);
			MakeHexagramImage(divinationResult.LaterHeavenHexagram, ref visualization, "[later_heaven_hexagram_line_", "_img]", true);

			// The counter is shared, so pre-heaven line ranges start at subcycle 0. Later-heaven
			// ranges start from the highest final subcycle the pre-heaven lines reached.
			int initialSubcycle = 0;
			MakeRangeInYears(divinationResult.PreHeavenHexagram, ref initialSubcycle, ref visualization, "[pre_heaven_line_", "_range]");
			MakeRangeInYears(divinationResult.LaterHeavenHexagram, ref initialSubcycle, ref visualization, "[later_heaven_line_", "_range]");

			// Fresh calculators for both hexagrams drive the optional sections and the fortune
			// values below.
			preHeavenauspiciousnessCalculator = new AuspiciousnessCalculator(divinationResult.PreHeavenHexagram);
			AuspiciousnessCalculator laterHeavenauspiciousnessCalculator = new AuspiciousnessCalculator(divinationResult.LaterHeavenHexagram);
			// The doubling section stays if either hexagram reports doubling. The help and
			// leadership sections depend on the pre-heaven hexagram alone.
			if (!preHeavenauspiciousnessCalculator.Doubling && !laterHeavenauspiciousnessCalculator.Doubling)
			{
				visualization = DeleteSection(visualization, "trigram_doubling");
			}
			if (!preHeavenauspiciousnessCalculator.HelpFromOthers)
			{
				visualization = DeleteSection(visualization, "help_from_others");
			}
			if (!preHeavenauspiciousnessCalculator.LeadershipOfOthers)
			{
				visualization = DeleteSection(visualization, "leadership_of_others");
			}

			// Primeval fortune is determined separately for each hexagram from the yearly pillar's
			// stem and branch letters. CalculateResultAuspiciousness then combines the two into
			// one value.
			HoMapLoMapBase.Auspiciousness primevalFortune = preHeavenauspiciousnessCalculator.CalculateResultAuspiciousness(preHeavenauspiciousnessCalculator.DeterminePrimevalFortune(divinationResult.YearlyPillar.CelestialStemLetter, divinationResult.YearlyPillar.HoraryBranchLetter), laterHeavenauspiciousnessCalculator.DeterminePrimevalFortune(divinationResult.YearlyPillar.CelestialStemLetter, divinationResult.YearlyPillar.HoraryBranchLetter));
			string primevalFortuneText = primevalFortune.ToString();
			// When the enum name contains "Very", a space is inserted at index 4, which splits a
			// leading "Very" from the rest, e.g. a value named VeryX becomes "Very X".
			if (primevalFortuneText.IndexOf("Very") >= 0)
			{
				primevalFortuneText = primevalFortuneText.Insert("Very".Length, " ");
			}

			// Season auspiciousness uses the heavenly and earthly numbers together with the season
			// name of the Chinese month.
			string seasonAuspiciousness = preHeavenauspiciousnessCalculator.DetermineSeasonAuspiciousness(divinationResult.HeavenlyNumber, divinationResult.EarthlyNumber, divinationResult.ChineseMonth.ChineseSeasonName).ToString();
			if (seasonAuspiciousness.IndexOf("Very") >= 0)
			{
				seasonAuspiciousness = seasonAuspiciousness.Insert("Very".Length, " ");
			}

			visualization = visualization.Replace("[primeval_fortune]", primevalFortuneText);
			visualization = visualization.Replace("[season_auspiciousness]", seasonAuspiciousness);
		}

		/// <summary>
		/// Supplies the image folder in two forms. [images_path] gets the plain path for HTML
		/// attributes. [images_path_two_slash] gets each backslash doubled for script string
		/// literals, so C:\App\img becomes C:\\App\\img.
		/// </summary>
		private void ReplaceImagesPath(ref string visualization)
		{
			visualization = visualization.Replace("[images_path]", m_ImagesPath);
			string imagesPathForScripts = m_ImagesPath.Replace(@"\", @"\\");
			visualization = visualization.Replace("[images_path_two_slash]", imagesPathForScripts);
		}

		/// <summary>
		/// Inserts hexagram statistics chart.
		/// </summary>
		/// <param name="divinationResults">Divination results.</param>
		/// <param name="fourPillarsTemplate">Bazi html visualization template.</param>
		[Encrypt]
		public void InsertHexagramStatistics(HoMapLoMapDivination divinationResults, ref string fourPillarsTemplate)
		{
			// Builds one script line per hexagram, indexed 0–63, whose value pairs the total count
			// with the hexagram number as text. E.g. hexagram 5 found once in pre-heaven and twice
			// in later-heaven cycles gives bg.xValues[4] = [3, '5'];.
			string hexagramStatistics = String.Empty;
			for (int hexagramNumber = 0; hexagramNumber < 64; hexagramNumber++)
			{
				int count = divinationResults.PreHeavenYearlyCycles.GetHexagramQuantity(hexagramNumber + 1) + divinationResults.LaterHeavenYearlyCycles.GetHexagramQuantity(hexagramNumber + 1);
				hexagramStatistics = hexagramStatistics + @"bg.xValues[" + hexagramNumber.ToString() + "] = " + "[" + count.ToString() + ", '" + (hexagramNumber + 1).ToString() + "'];\n";
			}
			// Every [hexstat] occurrence receives the whole script block.
			fourPillarsTemplate = fourPillarsTemplate.Replace("[hexstat]", hexagramStatistics);
		}

		/// <summary>
		/// Fills each prefix+N+postfix placeholder with the line's "initial - final" subcycle pair,
		/// e.g. "[pre_heaven_line_2_range]". The counter is only ever raised, to the largest final
		/// subcycle seen. Because it is passed by ref, the next call for another hexagram continues
		/// from there.
		/// </summary>
		[Encrypt]
		private void MakeRangeInYears(Hexagram hexagram, ref int initialSubcycle, ref string visualizationTemplate, string lineRangeTemplatePrefix, string lineRangeTemplatePostfix)
		{
			// line's range in cycles
			HexagramLinesCollection preHeavenHexagramLinesCollection = new HexagramLinesCollection(hexagram, initialSubcycle);
			foreach (HexagramLine hexagramLine in preHeavenHexagramLinesCollection)
			{
				if (hexagramLine.m_FinalSubcycle > initialSubcycle)
				{
					initialSubcycle = hexagramLine.m_FinalSubcycle;
				}
				visualizationTemplate = visualizationTemplate.Replace(lineRangeTemplatePrefix + hexagramLine.m_LineNumber.ToString() + lineRangeTemplatePostfix, hexagramLine.m_InitialSubcycle.ToString() + " - " + hexagramLine.m_FinalSubcycle.ToString());
			}
		}

		/// <summary>
		/// Gets formatted pre heaven hexagram representation in html format.
		/// </summary>
		/// <param name="divinationResults">Pre and later heaven hexagrams and yearly cycles hexagrams.</param>
		/// <param name="tempFileCollection">Temp file collection that receives the generated files.</param>
		/// <returns>Name of the file with pre heaven hexagram visualization in html format.</returns>
		[Encrypt]
		public string GetPreHeavenVisualization(HoMapLoMapDivination divinationResults, ref TempFileCollectionExtended tempFileCollection)
		{
			// The pre-heaven page shows the control line and fills line ranges starting at
			// subcycle 0. The inner hexagram section is filled next, then optional cards.
			string hexagramTemplate = FillPreHeavenHexagramTemplate(@"HexagramTemplates.PreHeavenHexagramTemplate.html", divinationResults.PreHeavenHexagram, true);
			FillInnerHexagramTemplate(divinationResults, ref hexagramTemplate);

			if (m_ShowIChingCards)
			{
				InjectIChingCardImage(divinationResults.PreHeavenHexagram, ref hexagramTemplate, ref tempFileCollection);
			}
			// save completed html visualization to temp file
			return SaveVisualizationToTempFile(hexagramTemplate, ref tempFileCollection);
		}

		[Encrypt]
		private void FillInnerHexagramTemplate(HoMapLoMapDivination divinationResults, ref string hexagramTemplate)
		{
			// The inner hexagram is derived from the pre-heaven hexagram; its lines are drawn
			// without control-line marking.
			HexagramText innerHexagram = GetHexagramText(divinationResults.PreHeavenHexagram.InnerHexagram, m_UsingTranslationName);
			hexagramTemplate = hexagramTemplate.Replace("[inner_hexagram_number]", divinationResults.PreHeavenHexagram.InnerHexagram.HexagramNumber.ToString());
			hexagramTemplate = hexagramTemplate.Replace("[inner_hexagram_name]", innerHexagram.m_HexagramName);
			hexagramTemplate = hexagramTemplate.Replace("[inner_hexagram_above]", innerHexagram.m_Above);
			hexagramTemplate = hexagramTemplate.Replace("[inner_hexagram_below]", innerHexagram.m_Below);
			MakeHexagramImage(divinationResults.PreHeavenHexagram.InnerHexagram, ref hexagramTemplate, "[inner_hexagram_line_", "_img]", false);

			// The judgment section is kept whenever the aphorism is not the empty string, even if
			// the comment is empty.
			if (innerHexagram.m_JudgmentAphorism != String.Empty)
			{
				hexagramTemplate = hexagramTemplate.Replace("[inner_hexagram_judgment_aphorism]", innerHexagram.m_JudgmentAphorism);
				hexagramTemplate = hexagramTemplate.Replace("[inner_hexagram_judgment_comment]", innerHexagram.m_JudgmentComment);
			}
			else
			{
				hexagramTemplate = DeleteSection(hexagramTemplate, "inner_hexagram_judgment_section");
			}
			// The image section is kept only when both aphorism and comment are non-empty.
			if (innerHexagram.m_ImageAphorism != String.Empty
				&& innerHexagram.m_ImageComment != String.Empty)
			{
				hexagramTemplate = hexagramTemplate.Replace("[inner_hexagram_image_aphorism]", innerHexagram.m_ImageAphorism);
				hexagramTemplate = hexagramTemplate.Replace("[inner_hexagram_image_comment]", innerHexagram.m_ImageComment);
			}
			else
			{
				// the image tag is not present, delete image section in template
				hexagramTemplate = DeleteSection(hexagramTemplate, "inner_hexagram_image_section");
			}
		}

		/// <summary>
		/// Gets formatted later heaven hexagram representation in html format.
		/// </summary>
		/// <param name="divinationResult">Pre and later heaven hexagrams and yearly cycles hexagrams.</param>
		/// <param name="tempFileCollection">Temp file collection that receives the generated files.</param>
		/// <returns>Name of the file with later heaven hexagram visualization in html format.</returns>
		[Encrypt]
		public string GetLaterHeavenVisualization(HoMapLoMapDivination divinationResult, ref TempFileCollectionExtended tempFileCollection)
		{
			// fill hexagram template, return completed visualization
			string hexagramTemplate = FillLaterHeavenHexagramTemplate(@"HexagramTemplates.LaterHeavenHexagramTemplate.html",
													 divinationResult.PreHeavenHexagram,
													 divinationResult.LaterHeavenHexagram,
													 true);
			// The later-heaven page's text comes from the later-heaven hexagram, while its ranges
			// cover both hexagrams.
			if (m_ShowIChingCards)
			{
				InjectIChingCardImage(divinationResult.LaterHeavenHexagram, ref hexagramTemplate, ref tempFileCollection);
			}
			// save completed html visualization to temp file
			return SaveVisualizationToTempFile(hexagramTemplate, ref tempFileCollection);
		}

		/// <summary>
		/// Filled with hexagram data during <see cref="GetHexagramText"/> execution.
		/// </summary>
		private struct HexagramText
		{
			/// <summary>
			/// Hexagram name.
			/// </summary>
			public string m_HexagramName;

			/// <summary>
			/// Hexagram comment.
			/// </summary>
			public string m_HexagramComment;

			/// <summary>
			/// Discription of the upper trigram.
			/// </summary>
			public string m_Above;

			/// <summary>
			/// Discription of the lower trigram.
			/// </summary>
			public string m_Below;

			/// <summary>
			/// Judgment by King Wen.
			/// </summary>
			public string m_JudgmentAphorism;

			/// <summary>
			/// Explains king Wen's judgment.
			/// </summary>
			public string m_JudgmentComment;

			/// <summary>
			/// Comment on the hexagram image.
			/// </summary>
			public string m_ImageAphorism;

			/// <summary>
			/// Explains comment on the hexagram image.
			/// </summary>
			public string m_ImageComment;

			/// <summary>
			/// Commenting the Duke of Chou ideas on lines.
			/// </summary>
			public string m_LinesAphorism;

			/// <summary>
			/// Explains Duke of Chou comments on lines.
			/// </summary>
			public string m_LinesComment;

			/// <summary>
			/// Commenting the Duke of Chou ideas with one line.
			/// </summary>
			public string[] m_OneLineAphorism;

			/// <summary>
			/// Explains Duke of Chou comments with one line.
			/// </summary>
			public string[] m_OneLineComment;

			/// <summary>
			/// Explains yearly estimation with control line.
			/// </summary>
			public string[] m_OneLineYearly;

			/// <summary>
			/// Explains keynotes with control line.
			/// </summary>
			public string[] m_OneLineKeynote;

			/// <summary>
			/// Explains dayly estimation with control line.
			/// </summary>
			public string[] m_OneLineDaily;

			/// <summary>
			/// Backing field, 0 in a new struct. A value of 0 makes every ControlLine property
			/// return an empty string.
			/// </summary>
			private int m_ControlLineNumber;
			public int ControlLineNumber
			{
				get { return m_ControlLineNumber; }
				set { m_ControlLineNumber = value; }
			}

			public string ControlLineAphorism
			{
				get {
					if (ControlLineNumber > 6
						|| ControlLineNumber < 1
						|| m_OneLineAphorism.GetLength(0) == 0)
					{
						return string.Empty;
					}
					return m_OneLineAphorism[m_ControlLineNumber - 1]; }
			}

			/// <summary>
			/// Same range and emptiness checks as ControlLineAphorism, reading the per-line
			/// comments.
			/// </summary>
			public string ControlLineComment
			{
				get
				{
					if (ControlLineNumber > 6
						|| ControlLineNumber < 1
						|| m_OneLineComment.GetLength(0) == 0)
					{
						return string.Empty;
					}
					return m_OneLineComment[m_ControlLineNumber - 1];
				}
			}

			/// <summary>
			/// Same checks, reading the per-line yearly texts used on the yearly page.
			/// </summary>
			public string ControlLineYearly
			{
				get
				{
					if (ControlLineNumber > 6
						|| ControlLineNumber < 1
						|| m_OneLineYearly.GetLength(0) == 0)
					{
						return string.Empty;
					}
					return m_OneLineYearly[m_ControlLineNumber - 1];
				}
			}

			/// <summary>
			/// Same checks, reading the per-line keynotes used on the yearly page.
			/// </summary>
			public string ControlLineKeynote
			{
				get
				{
					if (ControlLineNumber > 6
						|| ControlLineNumber < 1
						|| m_OneLineKeynote.GetLength(0) == 0)
					{
						return string.Empty;
					}
					return m_OneLineKeynote[m_ControlLineNumber - 1];
				}
			}

			/// <summary>
			/// Same checks, reading the per-line daily texts.
			/// </summary>
			public string ControlLineDaily
			{
				get
				{
					if (ControlLineNumber > 6
						|| ControlLineNumber < 1
						|| m_OneLineDaily.GetLength(0) == 0)
					{
						return string.Empty;
					}
					return m_OneLineDaily[m_ControlLineNumber - 1];
				}
			}
			
		}

		/// <summary>
		/// Reads all texts of the hexagram from the given translation.
		/// </summary>
		/// <param name="hexagram">Hexagram.</param>
		/// <param name="usingTranslationName">Name of the translation to read texts from.</param>
		/// <returns>Hexagram texts.</returns>
		[Encrypt]
		private HexagramText GetHexagramText(Hexagram hexagram, string usingTranslationName)
		{
			// The translations XML is read again on each call; nothing is cached here.
			XmlNode usingTranslationNode = GetUsingTranslationNode(usingTranslationName);
			HexagramText hexagramText = new HexagramText();
			// Reading the control line from the hexagram may throw. Any exception sets it to 0, so
			// the ControlLine properties return empty strings instead of failing.
			try
			{
				hexagramText.ControlLineNumber = hexagram.ControlLineNumber;
			}
			catch (Exception)
			{
				hexagramText.ControlLineNumber = 0;
			}
			// The hexagram element is found by its number attribute. Its name, above and below are
			// read directly, while a missing comment becomes an empty string.
			XmlNode hexagramNode = FindChildNode(usingTranslationNode, "hexagram", "number", hexagram.HexagramNumber.ToString());
			hexagramText.m_HexagramName = hexagramNode.Attributes["name"].InnerText;
			XmlNode hexagramCommentNode = FindChildNode(hexagramNode, "comment");
			hexagramText.m_HexagramComment = hexagramCommentNode != null ? hexagramCommentNode.InnerText : String.Empty;
			hexagramText.m_Above = FindChildNode(hexagramNode, "above").InnerText;
			hexagramText.m_Below = FindChildNode(hexagramNode, "below").InnerText;

			// judgment
			XmlNode judgmentNode = FindChildNode(hexagramNode, "judgment");
			// Without a judgment element both judgment fields stay null, the struct default. With
			// it, a missing child gives an empty string. The Inject methods rely on this
			// null-versus-empty distinction.
			if (judgmentNode != null)
			{
				XmlNode judgmentAphorismNode = FindChildNode(judgmentNode, "aphorism");
				XmlNode judgmentCommentNode = FindChildNode(judgmentNode, "comment");
				hexagramText.m_JudgmentAphorism = judgmentAphorismNode != null ? judgmentAphorismNode.InnerText : String.Empty;
				hexagramText.m_JudgmentComment = judgmentCommentNode != null ? judgmentCommentNode.InnerText : String.Empty;
			}

			// image
			XmlNode imageNode = FindChildNode(hexagramNode, "image");
			// Same null-versus-empty rule for the image texts.
			if (imageNode != null)
			{
				XmlNode imageAphorismNode = FindChildNode(imageNode, "aphorism");
				XmlNode imageCommentNode = FindChildNode(imageNode, "comment");
				hexagramText.m_ImageAphorism = imageAphorismNode != null ? imageAphorismNode.InnerText : String.Empty;
				hexagramText.m_ImageComment = imageCommentNode != null ? imageCommentNode.InnerText : String.Empty;
			}

			// lines summary
			XmlNode linesNode = FindChildNode(hexagramNode, "lines");
			// If the lines element is absent, FindChildNode returns null for every lookup below,
			// so all line texts become empty strings.
			XmlNode linesAphorismNode = FindChildNode(linesNode, "aphorism");
			XmlNode linesCommentNode = FindChildNode(linesNode, "comment");
			hexagramText.m_LinesAphorism = linesAphorismNode != null ? linesAphorismNode.InnerText : String.Empty;
			hexagramText.m_LinesComment = linesCommentNode != null ? linesCommentNode.InnerText : String.Empty;

			// each line
			hexagramText.m_OneLineAphorism = new string[6];
			hexagramText.m_OneLineComment = new string[6];
			hexagramText.m_OneLineYearly = new string[6];
			hexagramText.m_OneLineKeynote = new string[6];
			hexagramText.m_OneLineDaily = new string[6];
			// Always fills all six slots, line N at index N-1. A missing line element or missing
			// child gives an empty string, never null.
			for (int lineNumber = 1; lineNumber <= 6; lineNumber++)
			{
				XmlNode lineNode = FindChildNode(linesNode, "line", "number", lineNumber.ToString());
				XmlNode lineAphorismNode = FindChildNode(lineNode, "aphorism");
				XmlNode lineCommentNode = FindChildNode(lineNode, "comment");
				hexagramText.m_OneLineAphorism[lineNumber - 1] = lineAphorismNode != null ? lineAphorismNode.InnerText : String.Empty;
				hexagramText.m_OneLineComment[lineNumber - 1] = lineCommentNode != null ? lineCommentNode.InnerText : String.Empty;
				XmlNode lineYearlyNode = FindChildNode(lineNode, "yearly");
				hexagramText.m_OneLineYearly[lineNumber - 1] = lineYearlyNode != null ? lineYearlyNode.InnerText : String.Empty;
				XmlNode lineKeynoteNode = FindChildNode(lineNode, "keynote");
				hexagramText.m_OneLineKeynote[lineNumber - 1] = lineKeynoteNode != null ? lineKeynoteNode.InnerText : String.Empty;
				XmlNode lineDailyNode = FindChildNode(lineNode, "daily");
				hexagramText.m_OneLineDaily[lineNumber - 1] = lineDailyNode != null ? lineDailyNode.InnerText : String.Empty;
			}
			return hexagramText;
		}

		[Encrypt]
		private XmlNode GetUsingTranslationNode(string usingTranslationName)
		{
			// Returns the first translation element whose name attribute equals the given name
			// exactly, or null if none matches.
			XmlNode usingTranslationNode = null;
			XmlDocument translationXmlDocument = new XmlDocument();
			using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(m_TranslationsResourceName))
			{
				translationXmlDocument.Load(resourceStream);
			}
			foreach (XmlNode translationNode in translationXmlDocument.GetElementsByTagName("translation"))
			{
				if (translationNode.Attributes["name"].Value == usingTranslationName)
				{
					usingTranslationNode = translationNode;
					break;
				}
			}
			return usingTranslationNode;
		}

		/// <summary>
		/// Shared filler for the single, pre-heaven and later-heaven pages. The resource name is
		/// relative to the module name, e.g. "HexagramTemplates.HexagramTemplate.html" gets the
		/// module name and a dot in front.
		/// </summary>
		[Encrypt]
		private string FillHexagramTemplate(string hexagramTemplateResourceName, Hexagram hexagram, bool displayControlLine)
		{
			HexagramText hexagramText = GetHexagramText(hexagram, m_UsingTranslationName);
			// get html template
			hexagramTemplateResourceName = ResourceNames.ResourceModuleName + @"." + hexagramTemplateResourceName;
			StreamReader hexagramTemplateResourceReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(hexagramTemplateResourceName));
			string hexagramTemplate = hexagramTemplateResourceReader.ReadToEnd();
			hexagramTemplateResourceReader.Close();
			ReplaceImagesPath(ref hexagramTemplate);
			// substitute parameters
			hexagramTemplate = hexagramTemplate.Replace("[hexagram_number]", hexagram.HexagramNumber.ToString());
			hexagramTemplate = hexagramTemplate.Replace("[hexagram_name]", hexagramText.m_HexagramName);
			// The comment is never null after GetHexagramText, so the empty-string test alone
			// decides whether the hexagram_comment section is removed.
			if (hexagramText.m_HexagramComment != String.Empty)
			{
				hexagramTemplate = hexagramTemplate.Replace("[hexagram_comment]", hexagramText.m_HexagramComment);
			}
			else
			{
				hexagramTemplate = DeleteSection(hexagramTemplate, "hexagram_comment");
			}
			// Without control-line display, [controlline] and [controlline_aphorism] are left
			// unreplaced.
			if (displayControlLine)
			{
				hexagramTemplate = hexagramTemplate.Replace("[controlline]", hexagram.ControlLineNumber.ToString());
				hexagramTemplate = hexagramTemplate.Replace("[controlline_aphorism]", hexagramText.ControlLineAphorism);
			}
			hexagramTemplate = hexagramTemplate.Replace("[above]", hexagramText.m_Above);
			hexagramTemplate = hexagramTemplate.Replace("[below]", hexagramText.m_Below);
			InjectHexagramJudgment(hexagramText, ref hexagramTemplate);
			InjectHexagramImage(hexagramText, ref hexagramTemplate);

			// The lines summary section is kept only when both the aphorism and the comment are
			// non-empty.
			if (hexagramText.m_LinesAphorism != String.Empty
				&& hexagramText.m_LinesComment != String.Empty)
			{
				hexagramTemplate = hexagramTemplate.Replace("[lines_aphorism]", hexagramText.m_LinesAphorism);
				hexagramTemplate = hexagramTemplate.Replace("[lines_comment]", hexagramText.m_LinesComment);
			}
			else
			{
				hexagramTemplate = DeleteSection(hexagramTemplate, @"lines_summary_section");
			}

			// show each hexagram line
			for (int lineNumber = 1; lineNumber <= 6; lineNumber++)
			{
				// Only the control line's aphorism is wrapped in red, and only when
				// displayControlLine is true. Line comments are never highlighted.
				string oneLineTemplate = @"[line_" + lineNumber.ToString() + "_aphorism]";
				// check if this line is a control line
				if (displayControlLine && hexagram.ControlLineNumber == lineNumber)
				{
					string highlightStart = "<font color=\"red\">";
					string highlightEnd = "</font>";
					hexagramTemplate = hexagramTemplate.Replace(oneLineTemplate, highlightStart + hexagramText.m_OneLineAphorism[lineNumber - 1] + highlightEnd);
				}
				else
				{
					hexagramTemplate = hexagramTemplate.Replace(oneLineTemplate, hexagramText.m_OneLineAphorism[lineNumber - 1]);
				}
				hexagramTemplate = hexagramTemplate.Replace(@"[line_" + lineNumber.ToString() + @"_comment]", hexagramText.m_OneLineComment[lineNumber - 1]);
			}
			// Line images are added after the texts, with the control line marked when
			// displayControlLine is true.
			MakeHexagramImage(hexagram, ref hexagramTemplate, "[line_", "_img]", displayControlLine);
			return hexagramTemplate;
		}

		/// <summary>
		/// A pre-heaven page fills ranges for its own lines only, starting at subcycle 0.
		/// </summary>
		[Encrypt]
		private string FillPreHeavenHexagramTemplate(string hexagramTemplateResourceName, Hexagram preHeavenHexagram, bool displayControlLine)
		{
			int initialSubcycle = 0;
			string hexagramTemplate = FillHexagramTemplate(hexagramTemplateResourceName, preHeavenHexagram, displayControlLine);
			MakeRangeInYears(preHeavenHexagram, ref initialSubcycle, ref hexagramTemplate, "[pre_heaven_line_", "_range]");
			return hexagramTemplate;
		}

		/// <summary>
		/// Texts come from the later-heaven hexagram. Pre-heaven ranges are filled first, so
		/// later-heaven ranges continue from the highest pre-heaven final subcycle, matching the
		/// four-pillars page.
		/// </summary>
		[Encrypt]
		private string FillLaterHeavenHexagramTemplate(string hexagramTemplateResourceName, Hexagram preHeavenHexagram, Hexagram laterHeavenHexagram, bool displayControlLine)
		{
			int initialSubcycle = 0;
			string hexagramTemplate = FillHexagramTemplate(hexagramTemplateResourceName, laterHeavenHexagram, displayControlLine);
			MakeRangeInYears(preHeavenHexagram, ref initialSubcycle, ref hexagramTemplate, "[pre_heaven_line_", "_range]");
			MakeRangeInYears(laterHeavenHexagram, ref initialSubcycle, ref hexagramTemplate, "[later_heaven_line_", "_range]");
			return hexagramTemplate;
		}

		/// <summary>
		/// Describes an I Ching card deck and retrieves its card images from the
		/// embedded cards zip into temp files.
		/// </summary>
		private struct IChingDeck
		{
			/// <summary>
			/// Filled from a deck element's attributes in IChingCards.xml. m_CardImagePath is set
			/// only by GetCardImage.
			/// </summary>
			public string m_Name;
			public string m_Author;
			public string m_Hexagrams;         // numbers of hexagrams that have images
			public string m_Catalogue;         // zip catalogue
			public string m_Advertisement;
			public string m_BuyLink;           // link to sell site
			public string m_CardImagePath;     // card image path

			/// <summary>
			/// Splits the slash-separated list and compares each part as an integer; for "1/15/64",
			/// 15 gives true and 2 gives false. A non-numeric part makes Convert.ToInt32 throw
			/// FormatException.
			/// </summary>
			public bool IsAvailableForHexagram(int hexagramNumber)
			{
				string[] hexagramsAvailabilityInfo = m_Hexagrams.Split('/');
				foreach(string researchedHexagramNumber in hexagramsAvailabilityInfo)
				{
					if (hexagramNumber == Convert.ToInt32(researchedHexagramNumber))
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Returns one deck per deck element, in document order, with m_CardImagePath left
			/// null.
			/// </summary>
			public static ArrayList GetAllDecks()
			{
				ArrayList foundIChingCardDecks = new ArrayList();
				string decksInformationXmlResourceName = ResourceNames.ResourceModuleName + @".IChingCards.xml";
				XmlDocument xmlDoc = new XmlDocument();
				using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(decksInformationXmlResourceName))
				{
					xmlDoc.Load(resourceStream);
				}
				foreach (XmlNode deck in xmlDoc.GetElementsByTagName("deck"))
				{
					IChingDeck iChingDeckData = new IChingDeck();
					iChingDeckData.m_Name = deck.Attributes["name"].Value;
					iChingDeckData.m_Author = deck.Attributes["author"].Value;
					iChingDeckData.m_Hexagrams = deck.Attributes["hexagrams"].Value;
					iChingDeckData.m_Catalogue = deck.Attributes["catalogue"].Value;
					iChingDeckData.m_Advertisement = deck.Attributes["advertisement"].Value;
					iChingDeckData.m_BuyLink = deck.Attributes["buylink"].Value;
					foundIChingCardDecks.Add(iChingDeckData);
				}
				return foundIChingCardDecks;
			}

			/// <summary>
			/// Returns true only after the card for this hexagram is written to a new temp jpg
			/// whose path is stored in deck.m_CardImagePath. The deck is passed by ref because it
			/// is a struct; a copy would lose the path.
			/// </summary>
			public static bool GetCardImage(int hexagramNumber, ref IChingDeck deck, ref TempFileCollectionExtended tempFileCollection)
			{
				// skip deck if there is no card
				if(!deck.IsAvailableForHexagram(hexagramNumber))
				{
					return false;
				}
				// open cards zip
				string cardsZipResourceName = ResourceNames.ResourceModuleName + @".IChingCards.zip";
				ZipFile cardsZip = null;
				Stream fileStream = null;
				try
				{
					// The zip is opened anew over the embedded resource stream on every call.
					cardsZip = new ZipFile(Assembly.GetExecutingAssembly().GetManifestResourceStream(cardsZipResourceName));

					// extract image
					string imageEntryName = deck.m_Catalogue + @"/" + hexagramNumber.ToString("00") + @".jpg";
					// A missing entry makes GetEntry return null. The next line then throws, the
					// catch below handles it, and the method returns false.
					ZipEntry entry = cardsZip.GetEntry(imageEntryName);
					if (!entry.CanDecompress)
					{
						return false;
					}
					// The temp file name is obtained from the collection before any data is read.
					deck.m_CardImagePath = tempFileCollection.AddAutoGeneratedFileExtension(@"jpg");
					// The buffer is sized to the entry's uncompressed size, so the whole card is
					// held in memory.
					byte[] buffer = new byte[entry.Size];
					Stream zipStream = cardsZip.GetInputStream(entry);
					fileStream = File.Create(deck.m_CardImagePath);
					int totalRead = 0;
					int bytesRead;
					// Read may return fewer bytes than asked, so the loop repeats until the buffer
					// is full or the stream ends.
					while (totalRead < buffer.Length
						&& (bytesRead = zipStream.Read(buffer, totalRead, buffer.Length - totalRead)) > 0)
					{
						totalRead += bytesRead;
					}
					// A short read returns false without writing the card data.
					if (totalRead != (int)entry.Size)
					{
						zipStream.Close();
						fileStream.Close();
						return false;
					}
					fileStream.Write(buffer, 0, (int)entry.Size);
					fileStream.Flush();
					zipStream.Close();
					fileStream.Close();
				}
				catch (Exception)
				{
					// Any exception returns false, so one failing deck does not stop the caller
					// from trying the rest.
					return false;
				}
				finally
				{
					// The card file and the zip are closed on every path, an exception included.
					if (fileStream != null)
					{
						fileStream.Close();
					}
					if (cardsZip != null)
					{
						cardsZip.Close();
					}
				}
				// Reached only after the full card was written.
				return true;
			}
		}

		[Encrypt]
		private void InjectIChingCardImage(Hexagram hexagram, ref string hexagramTemplate, ref TempFileCollectionExtended tempFileCollection)
		{
			// The decks are reloaded on every call. Each copy is passed by ref so the image path
			// set by GetCardImage stays in the copy added to the found list.
			ArrayList iChingDecks = IChingDeck.GetAllDecks();
			ArrayList foundIChingCardDecks = new ArrayList();
			for (int deckNumber = 0; deckNumber < iChingDecks.Count; deckNumber++)
			{
				IChingDeck iChingDeck = (IChingDeck)iChingDecks[deckNumber];
				if (IChingDeck.GetCardImage(hexagram.HexagramNumber, ref iChingDeck, ref tempFileCollection))
				{
					foundIChingCardDecks.Add(iChingDeck);
				}
			}
			// check if found at least one i ching deck for hexagram
			if (foundIChingCardDecks.Count == 0)
			{
				// No deck has a card for this hexagram, so the template is returned unchanged.
				return;
			}

			// find text insert position
			int insertPosition = hexagramTemplate.IndexOf(@"<!--i_ching_cards-->");
			if (insertPosition == -1)
			{
				return;
			}
			insertPosition += @"<!--i_ching_cards-->".Length;
			// insert cards block header
			string iChingCardsBlockhEader = @"<div style=""float:right; font-size:xx-small; border-spacing:5px; border: hidden; border-color:#000000; border-width:thin;"">";
			// Produces one div holding, per deck, a paragraph with the linked card image and the
			// deck's advertisement text, then the closing div. insertPosition advances by each
			// insert's length, so cards keep deck order.
			hexagramTemplate = hexagramTemplate.Insert(insertPosition, iChingCardsBlockhEader);
			insertPosition += iChingCardsBlockhEader.Length;
			// insert cards image
			foreach (IChingDeck iChingDeck in foundIChingCardDecks)
			{
				string iChingCardTemplate = @"<p align=""center""><a href=""" + iChingDeck.m_BuyLink + @"""><img src=""" + iChingDeck.m_CardImagePath + @""" border=""0"" vspace=""5""></a><br>"
										 + iChingDeck.m_Advertisement
										 + @"</p>";
				hexagramTemplate = hexagramTemplate.Insert(insertPosition, iChingCardTemplate);
				insertPosition += iChingCardTemplate.Length;
			}
			// insert cards block footer
			hexagramTemplate = hexagramTemplate.Insert(insertPosition, "</div>");
		}

		/// <summary>
		/// Follows the same null-versus-empty rule as the cycle pages. When the image is absent, it
		/// removes the image_aphorism block as well as image_section.
		/// </summary>
		[Encrypt]
		private void InjectHexagramImage(HexagramText hexagramText, ref string hexagramTemplate)
		{
			if (hexagramText.m_ImageAphorism == String.Empty
				&& hexagramText.m_ImageComment == String.Empty)
			{
				// image or image tag is not present, delete image section in template
				hexagramTemplate = DeleteSection(hexagramTemplate, "image_section");
				hexagramTemplate = DeleteSection(hexagramTemplate, "image_aphorism");
			}
			else
			{
				// image exists, insert it
				if (hexagramText.m_ImageAphorism == null
					&& hexagramText.m_ImageComment == null)
				{
					// image or image tag is not present, delete image section in template
					hexagramTemplate = DeleteSection(hexagramTemplate, "image_section");
					hexagramTemplate = DeleteSection(hexagramTemplate, "image_aphorism");
				}
				else
				{
					hexagramTemplate = hexagramTemplate.Replace("[image_aphorism]", hexagramText.m_ImageAphorism != null ? hexagramText.m_ImageAphorism : string.Empty);
					hexagramTemplate = hexagramTemplate.Replace("[image_comment]", hexagramText.m_ImageComment != null ? hexagramText.m_ImageComment : string.Empty);
				}
			}
		}

		/// <summary>
		/// Same rule for the judgment: when absent, both the judgment_aphorism block and
		/// judgment_section are removed.
		/// </summary>
		[Encrypt]
		private void InjectHexagramJudgment(HexagramText hexagramText, ref string hexagramTemplate)
		{
			if (hexagramText.m_JudgmentAphorism == String.Empty
				&& hexagramText.m_JudgmentComment == String.Empty)
			{
				// the judgment tag is not present, delete judgment section in template
				hexagramTemplate = DeleteSection(hexagramTemplate, "judgment_aphorism");
				hexagramTemplate = DeleteSection(hexagramTemplate, "judgment_section");
			}
			else
			{
				// judgment exists, insert it
				if (hexagramText.m_JudgmentAphorism == null
					&& hexagramText.m_JudgmentComment == null)
				{
					// the judgment tag is not present, delete judgment section in template
					hexagramTemplate = DeleteSection(hexagramTemplate, "judgment_aphorism");
					hexagramTemplate = DeleteSection(hexagramTemplate, "judgment_section");
				}
				else
				{
					hexagramTemplate = hexagramTemplate.Replace("[judgment_aphorism]", hexagramText.m_JudgmentAphorism != null ? hexagramText.m_JudgmentAphorism : string.Empty);
					hexagramTemplate = hexagramTemplate.Replace("[judgment_comment]", hexagramText.m_JudgmentComment != null ? hexagramText.m_JudgmentComment : string.Empty);
				}
			}
		}

		[Encrypt]
		private void MakeHexagramImage(Hexagram hexagram, ref string visualizationTemplate, string lineImageTemplatePrefix, string lineImageTemplatePostfix, bool markControlLine)
		{
			// line images
			HexagramLinesCollection hexagramLinesCollection = new HexagramLinesCollection(hexagram);
			foreach (HexagramLine hexagramLine in hexagramLinesCollection)
			{
				string oneLineImageTemplateID = lineImageTemplatePrefix + hexagramLine.m_LineNumber.ToString() + lineImageTemplatePostfix;
				// & on two bools evaluates both sides and gives the same result as &&.
				if (hexagramLine.m_IsControl & markControlLine)
				{
					if (hexagramLine.m_IsBroken)
					{
						visualizationTemplate = visualizationTemplate.Replace(oneLineImageTemplateID, m_BrokenControlLinePath);
					}
					else
					{
						visualizationTemplate = visualizationTemplate.Replace(oneLineImageTemplateID, m_SolidControlLinePath);
					}
				}
				else
				{
					if (hexagramLine.m_IsBroken)
					{
						visualizationTemplate = visualizationTemplate.Replace(oneLineImageTemplateID, m_BrokenLinePath);
					}
					else
					{
						visualizationTemplate = visualizationTemplate.Replace(oneLineImageTemplateID, m_SolidLinePath);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first direct child with the given name, or null. A null parent also returns
		/// null, which lets callers chain lookups without checks.
		/// </summary>
		[Encrypt]
		private XmlNode FindChildNode(XmlNode parentNode, string childNodeName)
		{
			if (parentNode == null)
			{
				return null;
			}

			XmlNode selectedNode = null;
			foreach (XmlNode node in parentNode.ChildNodes)
			{
				if (node.Name == childNodeName)
				{
					selectedNode = node;
					break;
				}
			}
			return selectedNode;
		}

		/// <summary>
		/// Also requires the attribute to equal the given text, compared as a string, e.g.
		/// number="3".
		/// </summary>
		[Encrypt]
		private XmlNode FindChildNode(XmlNode parentNode, string childNodeName, string childNodeAttributeName, string childNodeAttributeValue)
		{
			if (parentNode == null)
			{
				return null;
			}
			XmlNode selectedNode = null;
			foreach (XmlNode node in parentNode.ChildNodes)
			{
				if (node.Name == childNodeName && node.Attributes[childNodeAttributeName].Value == childNodeAttributeValue)
				{
					selectedNode = node;
					break;
				}
			}
			return selectedNode;
		}

		/// <summary>
		/// This method could be used for cutting unnecessary template sections that
		/// might complicate code.
		/// </summary>
		/// <param name="template">Template to precess.</param>
		/// <param name="sectionName">Section name to delete.</param>
		/// <returns>Template without the sectin.</returns>
		[Encrypt]
		private string DeleteSection(string template, string sectionName)
		{
			// Example: in "a<!--x_begin-->b<!--x_end-->c" with section "x", pos1 is 1 and pos2 is
			// 16. The call removes 16-1+12 = 27 characters, leaving "ac", so both tags go with the
			// content.
			string sectionBeginTag = @"<!--" + sectionName + @"_begin-->";
			string sectionEndTag = @"<!--" + sectionName + @"_end-->";
			int pos1 = template.IndexOf(sectionBeginTag);
			int pos2 = template.IndexOf(sectionEndTag);
			// If either tag is missing, the template is returned unchanged.
			if (pos1 == -1 || pos2 == -1)
			{
				return template;
			}
			// Only the first begin tag and the first end tag are used, so a section that appears
			// twice loses only its first copy.
			return template.Remove(pos1, pos2 - pos1 + sectionEndTag.Length);
		}

		/// <summary>
		/// Saves chart data to a temp file.
		/// </summary>
		/// <param name="chartData">Chart data to save to temp file.</param>
		/// <param name="tempFileCollection">Temp file collection that receives the generated files.</param>
		/// <returns>Chart data temp file path.</returns>
		[Encrypt]
		private string SaveChartDataToTempFile(string chartData, ref TempFileCollectionExtended tempFileCollection)
		{
			// Writes the chart data to a new .xml temp file named by the collection and returns
			// that file's path.
			string chartDataTempFileName = tempFileCollection.AddAutoGeneratedFileExtension("xml");
			StreamWriter chartDataTempFileWriter = File.CreateText(chartDataTempFileName);
			chartDataTempFileWriter.Write(chartData);
			chartDataTempFileWriter.Close();
			return chartDataTempFileName;
		}

		[Encrypt]
		private string SaveVisualizationToTempFile(string visualization, ref TempFileCollectionExtended tempFileCollection)
		{
			// File.CreateText writes UTF-8. The writer is closed before the path is returned, so
			// the file is complete when the caller opens it.
			string tempFileName = tempFileCollection.AddAutoGeneratedFileExtension("html");
			StreamWriter chartDataTempFileWriter = File.CreateText(tempFileName);
			chartDataTempFileWriter.Write(visualization);
			chartDataTempFileWriter.Close();
			return tempFileName;
		}
	}
}
