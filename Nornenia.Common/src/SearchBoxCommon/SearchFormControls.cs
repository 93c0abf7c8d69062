/*
 * Keeps an ordered ArrayList of SearchFormControl3 items and turns them into HTML form markup, XML
 * text or a merged set. Serialize and deserialize make an XmlSerializer round trip over the public
 * fields, and Clone is built on that pair to copy the collection. The two template builders add a
 * table row for each control and append the table to a form passed in, leaving out markup that
 * already appears in that form. AppendControls merges another collection and skips controls of a
 * kind already present for the same field. Add, the template builders and AppendControls log
 * failures at Warn and do not rethrow them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Web;

namespace SearchBoxCommon {
	/// <summary>
	/// Description of a operator
	/// </summary>
	[Serializable]
	public class SearchOperatorDescription {
		private string name;
		private string caption;
		private ValueCount valueCount;

		public SearchOperatorDescription() { }

		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		public string Caption {
			get {
				return this.caption;
			}
			set {
				this.caption = value;
			}
		}

		public ValueCount ValueCount {
			get {
				return this.valueCount;
			}
			set {
				this.valueCount = value;
			}
		}
	}

	/// <summary>
	/// Collection of Search form controls.
	/// </summary>
	[Serializable]
	public class SearchFormControls : System.ICloneable {
		/// <summary>
		/// One logger shared by every instance. Add, the template builders and AppendControls write
		/// caught exceptions to it and do not rethrow them.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger("SearchBoxCommon");

		/// <summary>
		/// The list of all the control added.
		/// </summary>
		[XmlArrayItem(typeof(SearchFormControl3))]
		public ArrayList searchFormControls;
		public int version;

		/// <summary>
		/// The list starts empty, so Count and the loops work at once. XmlSerializer also needs
		/// this public parameterless constructor to rebuild the object.
		/// </summary>
		public SearchFormControls() {
			this.searchFormControls = new ArrayList();
		}

		/// <summary>
		/// Return the number of search form controls.
		/// </summary>
		public int Count {
			get {
				return this.searchFormControls.Count;
			}
		}

		/// <summary>
		/// Serializes a SearchFormControls instance to a string.
		/// </summary>
		/// <param name="sc">search form controls</param>
		/// <returns>serialized string</returns>
		public static string serialize(SearchFormControls sc) {
			// Only the public fields searchFormControls (written as SearchFormControl3 items) and
			// version reach the XML.
			StringWriter writer = new StringWriter();
			XmlSerializer serializer = new XmlSerializer(typeof(SearchFormControls));

			serializer.Serialize(writer, sc);
			string serialized = writer.ToString();
			writer.Close();

			return serialized;
		}

		/// <summary>
		/// Deserializes an xml string to a SearchFormControls object.
		/// </summary>
		/// <param name="xml">serialized string</param>
		/// <returns> search form controls</returns>
		public static SearchFormControls deserialize(string xml) {
			// Null or empty input gives null rather than an exception.
			if (string.IsNullOrEmpty(xml)) {
				return null;
			}
			StringReader reader = new StringReader(xml);

			XmlSerializer serializer = new XmlSerializer(typeof(SearchFormControls));
			return (SearchFormControls)serializer.Deserialize(reader);
		}

		/// <summary>
		/// Adds the search form control object to the collection. 
		/// </summary>
		/// <param name="sfc">The search form control object of format SearchFormControl.</param>
		public void Add(SearchFormControl3 sfc) {
			try {
				// If adding throws, the exception is logged and the call returns normally without
				// adding the item.
				int i = this.searchFormControls.Add(sfc);
			} catch (Exception ex) {
				log.Warn("Error while adding search form control: " + ex.ToString());
				log.Warn("Stacktrace: " + this.ToString());
			}
		}

		/// <summary>
		/// Adds the search form control object to the collection. 
		/// </summary>
		/// <param name="o">The search form control object of format SearchFormControl.</param>
		public void Add(object o) {
			try {
				// Any object that is not a SearchFormControl3 fails the cast. The
				// InvalidCastException is logged and nothing is added.
				this.searchFormControls.Add((SearchFormControl3)o);
			} catch (Exception ex) {
				log.Warn("Error while adding search form control: " + ex.ToString());
				log.Warn("Stacktrace: " + this.ToString());
			}
		}


		/// <summary>
		/// Removes a FormControl based on the RepositoryFieldID
		/// </summary>
		/// <param name="repositoryFieldID">The search form control SI.</param>
		public bool RemoveById(int repositoryFieldID) {
			// Only the first control with the given field id is removed, and true is returned.
			// Later controls with the same id stay in the list.
			for (int i=0; i < this.searchFormControls.Count; i++) {
				if (((SearchFormControl3)this.searchFormControls[i]).repositoryFieldID == repositoryFieldID) {
					this.searchFormControls.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the added search form control with the given repository field id.
		/// </summary>
		public SearchFormControl3 this[int index] {
			get {
				// The argument is compared with repositoryFieldID, not used as a position, and the
				// first match is returned. If no control matches, ArgumentOutOfRangeException is
				// thrown.
				foreach (SearchFormControl3 sfc in this.searchFormControls) {
					if (sfc.repositoryFieldID == index) {
						return sfc;
					}
				}
				throw new System.ArgumentOutOfRangeException("id does not exist");
			}
		}

		/// <summary>
		/// Create an Html form template based on the added search form controls.
		/// Example:
		/// Title:
		/// [ControlID]
		/// --------------------------
		/// Author: [ControlID]
		/// </summary>
		/// <returns>an html form</returns>
		public string CreateHtmlSearchFormTemplate(string recentHtmlForm) {
			// Builds a three-column table: caption, a hidden value input, and the select control
			// with an optional operator select.
			StringBuilder sb = new StringBuilder();
			string caption = string.Empty;
			try {
				sb.Append("<table border='0' cellspacing='5'  cellpadding='3' width='100%'>\r\n");
				foreach (SearchFormControl3 sfc in this.searchFormControls) {
					caption = sfc.caption;
					// Captions are always HTML-encoded, inside or outside a web request.
					caption = HttpUtility.HtmlEncode(caption);
					switch (sfc.formControlType) {
						case FormControlType2.TextBox:
						case FormControlType2.DropDown:
						case FormControlType2.DropDownList:
							string ctrlClass = string.Empty;
							string ctrlOperatorOption = string.Empty;
							switch (sfc.formControlType) {
								case FormControlType2.TextBox:
									ctrlClass = "SFCTRL_textbox";
									break;
								case FormControlType2.DropDownList:
								case FormControlType2.DropDown:
									ctrlClass = "SFCTRL_dropdown";

									// Dropdowns get an operator select that offers only "=". For
									// example, levelID 2 and columnName "Author" give id
									// ctrl_2_AuthorOperator.
									ctrlOperatorOption = @"=<select class='SFCTRL_operator' id='ctrl_{0}_{1}Operator' name='ctrl_{0}_{1}Operator'><option value='='>=</option></select>";
									ctrlOperatorOption = string.Format(ctrlOperatorOption, sfc.levelID, sfc.columnName);
									break;
							}
							// The hidden input and the select use the same id pattern
							// ctrl_{level}_{column}.
							string ctrlControl = @"<input type='hidden' name='ctrl_{0}_{1}' id='ctrl_{0}_{1}'>";
							ctrlControl = string.Format(ctrlControl, sfc.levelID, sfc.columnName);

							string ctrlHtml = @"<select class='" + ctrlClass + "' id='ctrl_{0}_{1}' name='ctrl_{0}_{1}'></select>";
							ctrlHtml = string.Format(ctrlHtml, sfc.levelID, sfc.columnName);


							// Markup found in recentHtmlForm is blanked so a control already on
							// the form is not emitted twice. The row is skipped only when both the
							// select and the hidden input are found. The check looks at
							// recentHtmlForm only, not at rows built earlier in this call.
							if (recentHtmlForm.IndexOf(ctrlHtml) >= 0) {
								ctrlHtml = string.Empty;
							}

							if (recentHtmlForm.IndexOf(ctrlControl) >= 0) {
								ctrlControl = string.Empty;
							}

							if (ctrlHtml != "" || ctrlControl != "") {
								sb.Append("\t<tr>\r\n");
								// The level prefix appears only for a positive levelID: level 2
								// with "Author" gives title "2_Author", and level 0 gives
								// "Author".
								sb.Append("\t\t<td class='SFCTRL_caption' title='" + (sfc.levelID > 0 ? sfc.levelID + "_" : "") + sfc.columnName + "'>" + caption + "</td>\r\n");
								sb.Append("\t\t<td class='SFCTRL_operator'>" + ctrlControl + "</td>\r\n");
								sb.Append("\t\t<td nowrap class='SFCTRL_dropdown'>" + ctrlHtml + ctrlOperatorOption + "</td>\r\n");
								sb.Append("\t</tr>\r\n");
							}
							break;
						case FormControlType2.Hidden:
							// Hidden controls use the fld prefix, e.g. fld2_Author. The input goes
							// in the first cell and the other two cells stay empty.
							string ctrlHidden = @"<input type='hidden' value='' name='fld{0}_{1}' id='fld{0}_{1}'>";
							ctrlHidden = string.Format(ctrlHidden, sfc.levelID, sfc.columnName);

							if (recentHtmlForm.IndexOf(ctrlHidden) >= 0) {
								ctrlHidden = string.Empty;
							}

							if (!string.IsNullOrEmpty(ctrlHidden)) {
								sb.Append("\t<tr>\r\n");
								sb.Append("\t\t<td class='SFCTRL_caption'>" + ctrlHidden + "</td>\r\n");
								sb.Append("\t\t<td class='SFCTRL_operator'></td>\r\n");
								sb.Append("\t\t<td class='SFCTRL_dropdown'></td>\r\n");
								sb.Append("\t</tr>\r\n");
							}
							break;
						case FormControlType2.FullText:
							// The full-text select has a fixed id that does not depend on level or
							// column, so once it appears in recentHtmlForm no further full-text
							// row is added.
							string ctrlSelff = @"<select id='ctrl_Selff' name='ctrl_Selff'></select>";

							if (recentHtmlForm.IndexOf(ctrlSelff) >= 0) {
								ctrlSelff = string.Empty;
							}

							if (!string.IsNullOrEmpty(ctrlSelff)) {
								sb.Append("\t<tr>\r\n");
								sb.Append("\t\t<td class='SFCTRL_caption' title='" + (sfc.levelID > 0 ? sfc.levelID + "_" : "") + "FullText'>" + caption + "</td>\r\n");
								sb.Append("\t\t<td class='SFCTRL_operator'></td>\r\n");
								sb.Append("\t\t<td nowrap class='SFCTRL_dropdown'>" + ctrlSelff + "</td>\r\n");
								sb.Append("\t</tr>\r\n");
							}
							break;
						// Label, Rule and Image rows are always emitted; they are not checked
						// against recentHtmlForm. The label's id comes from the control's GUID.
						case FormControlType2.Label:
							sb.Append("\t<tr>\r\n");
							sb.Append("\t\t<td colspan='3'><div class='SFCTRL_label' id='sfcTxt_" + sfc.GUID.ToString() + "'>" + caption + "</div></td>\r\n");
							sb.Append("\t</tr>\r\n");
							break;
						case FormControlType2.Rule:
							sb.Append("\t<tr>\r\n");
							sb.Append("\t\t<td colspan='3'><hr class='SFCTRL_hr'></td>\r\n");
							sb.Append("\t</tr>\r\n");
							break;
						case FormControlType2.Image:
							sb.Append("\t<tr>\r\n");
							// imageFile is placed into the src attribute exactly as stored.
							sb.Append("\t\t<td colspan='3' align='center'><img border='0' src='" + sfc.imageFile + "'></td>\r\n");
							sb.Append("\t</tr>\r\n");
							break;
					}
				}

				sb.Append("</table>\r\n");
			} catch (Exception ex) {
				log.Warn("Error while creating HTML form:" + ex.ToString());
				log.Warn("Stacktrace: " + this.ToString());
			}
			// New rows always follow the form passed in, so earlier markup keeps its place.
			return recentHtmlForm + sb.ToString();
		}

		/// <summary>
		/// The succeeding description is not guaranteed valid.
		/// Create an Html form template based on the added search form controls.
		/// Example:
		/// Title:
		/// 
		///[ControlID] Author:[ControlID]
		/// 
		/// </summary>
		/// <returns>an html form</returns>
		public string CreateHtmlFormTemplate(string recentHtmlForm) {
			// Two-column variant. Ids use only the column name, with no level, and there is no
			// hidden input. Hidden and FullText controls produce no rows.
			string ctrl = "";
			string caption = "";
			try {
				ctrl = "<table border='0' cellspacing='2' width='100%'>\r\n";

				foreach (SearchFormControl3 sfc in this.searchFormControls) {

					caption = sfc.caption;
					caption = HttpUtility.HtmlEncode(caption);
					if (sfc.formControlType == FormControlType2.TextBox || sfc.formControlType == FormControlType2.DropDown || sfc.formControlType == FormControlType2.DropDownList) {
						string ctrlClass = "";
						string ctrlOperatorOption = "";
						switch (sfc.formControlType) {
							case FormControlType2.TextBox:
								ctrlClass = "SFCTRL_textbox";
								break;
							case FormControlType2.DropDownList:
							case FormControlType2.DropDown:
								ctrlClass = "SFCTRL_dropdown";
								// For example, columnName "Author" gives id ctrl_AuthorOperator,
								// wrapped in non-breaking spaces.
								ctrlOperatorOption = "&nbsp;=&nbsp;<select class='operator' id='ctrl_{0}Operator' name='ctrl_{0}Operator'><option value='='>=</option></select>";
								ctrlOperatorOption = string.Format(ctrlOperatorOption, sfc.columnName);
								break;
						}

						string ctrlHtml = "<select class='" + ctrlClass + "' id='ctrl_{0}' name='ctrl_{0}'></select>";
						ctrlHtml = string.Format(ctrlHtml, sfc.columnName);

						// As in the three-column builder, a select already present in
						// recentHtmlForm is not emitted again.
						if (recentHtmlForm.IndexOf(ctrlHtml) >= 0) {
							ctrlHtml = string.Empty;
						}

						if (ctrlHtml != "") {
							ctrl += "\t<tr>\r\n";
							ctrl += "\t\t<td class='SFCTRL_caption' title='" + (sfc.levelID > 0 ? sfc.levelID + "_" : "") + sfc.columnName + "'>" + caption + "</td>\r\n";
							ctrl += "\t\t<td nowrap class='SFCTRL_dropdown'>" + ctrlHtml + ctrlOperatorOption + "</td>\r\n";
							ctrl += "\t</tr>\r\n";
						}
					} else if (sfc.formControlType == FormControlType2.Label) {
						ctrl += "\t<tr>\r\n";
						// This label div uses class 'label', not 'SFCTRL_label' as in the
						// three-column builder.
						ctrl += "\t\t<td colspan='2'><div class='label' id='sfcTxt_" + sfc.GUID.ToString() + "'>" + caption + "</div></td>\r\n";
						ctrl += "\t</tr>\r\n";
					} else if (sfc.formControlType == FormControlType2.Rule) {
						ctrl += "\t<tr>\r\n";
						ctrl += "\t\t<td colspan='2'><hr class='SFCTRL_hr'></td>\r\n";
						ctrl += "\t</tr>\r\n";
					} else if (sfc.formControlType == FormControlType2.Image) {
						ctrl += "\t<tr>\r\n";
						ctrl += "\t\t<td colspan='2' align='center'><img border='0' src='" + sfc.imageFile + "'></td>\r\n";
						ctrl += "\t</tr>\r\n";
					}
				}

				ctrl += "</table>\r\n";
			} catch (Exception ex) {
				log.Warn("Error while creating HTML form:" + ex.ToString());
				log.Warn("Stacktrace: " + this.ToString());
			}
			return recentHtmlForm + ctrl;
		}

		/// <summary>
		/// Appends the search form control. One control appended should not be more than once.
		/// </summary>
		public void AppendControls(SearchFormControls controls) {
			// Each incoming control is checked against this collection as it grows, so duplicates
			// inside the incoming set are filtered too. Added items are the same object
			// references, not copies.
			try {
				foreach (SearchFormControl3 sfcNew in controls.searchFormControls) {
					bool found = false;
					// TextBox controls count as duplicates only against an existing TextBox with
					// the same field id. For example, with a TextBox for field 12 already present,
					// a new TextBox for 12 is skipped, but a DropDown for 12 is added.
					if (sfcNew.formControlType == FormControlType2.TextBox) {
						found = false;
						foreach (SearchFormControl3 sfc in this.searchFormControls) {
							if (sfc.repositoryFieldID == sfcNew.repositoryFieldID) {
								if (sfc.formControlType == FormControlType2.TextBox) {
									found = true;
									break;
								}
							}
						}
						if (!found) {
							int i = this.searchFormControls.Add(sfcNew);
						}
					} else if (sfcNew.formControlType == FormControlType2.Hidden) {
						found = false;
						foreach (SearchFormControl3 sfc in this.searchFormControls) {
							if (sfc.repositoryFieldID == sfcNew.repositoryFieldID) {
								if (sfc.formControlType == FormControlType2.Hidden) {
									found = true;
									break;
								}
							}
						}
						if (!found) {
							int i = this.searchFormControls.Add(sfcNew);
						}
					} else if (sfcNew.formControlType == FormControlType2.DropDown || sfcNew.formControlType == FormControlType2.DropDownList) {
						// DropDown and DropDownList count as one kind here, so one of either type
						// blocks the other for the same field.
						found = false;
						foreach (SearchFormControl3 sfc in this.searchFormControls) {
							if (sfc.repositoryFieldID == sfcNew.repositoryFieldID) {
								if (sfc.formControlType == FormControlType2.DropDown || sfc.formControlType == FormControlType2.DropDownList) {
									found = true;
									break;
								}
							}
						}
						if (!found) {
							int i = this.searchFormControls.Add(sfcNew);
						}
					}
					else if (sfcNew.formControlType == FormControlType2.FullText) {
						// Only one FullText control is kept per collection, whatever its field id.
						found = false;
						foreach (SearchFormControl3 sfc in this.searchFormControls) {
							if (sfc.formControlType == FormControlType2.FullText) {
								found = true;
								break;
							}
						}
						if (!found) {
							int i = this.searchFormControls.Add(sfcNew);
						}
					} else {
						// Labels, rules, images and any other types are always appended, even if
						// repeated.
						int i = this.searchFormControls.Add(sfcNew);
					}
				}
			} catch (Exception ex) {
				log.Warn("Error while appending search form controls: " + ex.ToString());
				log.Warn("Stacktrace: " + this.ToString());
			}
		}

		/// <summary>
		/// Creates a copy of itself and returns this.
		/// </summary>
		/// <returns>A copy of this</returns>
		public object Clone() {
			// Makes a deep copy through an XML round trip. Only state that XmlSerializer writes
			// survives in the copy.
			return SearchFormControls.deserialize(SearchFormControls.serialize(this));
		}

		/// <summary>
		/// Returns all the controls as a list.
		/// </summary>
		/// <returns>The controls as a list</returns>
		public IList<SearchFormControl3> AsList() {
			// The new list holds the same control objects. Adding or removing list entries leaves
			// the collection unchanged, but edits to a control show in both.
			IList<SearchFormControl3> list = new List<SearchFormControl3>();
			foreach (SearchFormControl3 sfc in this.searchFormControls) {
				list.Add(sfc);
			}
			return list;
		}
	}

}
