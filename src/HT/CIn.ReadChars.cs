/*
 * Supplies HTML characters one at a time to the parser and keeps the group stack used while
 * processing elements. GetHtmlChar wraps GetHtmlCharRaw, which first pops characters pushed back
 * by PushHtmlChar, then reads either from an open stream (a leading FF FE byte pair selects 16-bit
 * little-endian decoding) or from the in-memory buffer. When the first character is read,
 * GetHtmlChar checks for an EF BB BF mark and then calls ReadSeqFileTags. That method scans the
 * whole source once and records each tag, plus inferred tr, td and closing tags, with its nesting
 * level in html.SeqFileTag through AddSeqFileTag, then numbers siblings per level. PushHtmlGroup
 * and CloseElement maintain html.group and force-close li, dt and dd by routing a fake tag through
 * ProcessHtmlControl.
 */
using System;

namespace CalvoTia.HT {
	partial class CIn : COp
	{
		/// <summary>
		/// Builds the tag sequence from the file named by html.LocFile, loaded into memory, or else
		/// from a copy of html.buf. ASCII letters are lowercased first so tag names compare without
		/// case handling. Returns false only when the file cannot be loaded.
		/// </summary>
		bool ReadSeqFileTags(hc.ClsHtml html)
		{
			char[] buf = html.buf;
			int bufLen = html.BufLen;
			int i, j, k;
			int level = 0, level2;
			int maxLevel = 0, lastLevel;
			bool beginTag, endTag;
			string curTag = "";
			bool inComment = false;
			bool inCmntLine = false, inCmntBlock = false;

			bool curTagIsScript = false;

			hc.ClsSeqFileTag seqFileTag;
			// siblingTag[n] holds the name of the tag currently open at nesting level n; it is the
			// stack used to match closing tags and to decide when a fake tr or td is needed.
			string[] siblingTag = new string[MAX_TAG_LEVELS+1];

			if (html.LocFile != null) {
				buf = tern.TerFileToMem(html.LocFile, ref bufLen);
				if (buf == null) return false;
			} else if (buf != null) {
				// Works on a copy so the caller's buffer keeps its original case.
				buf = (char[])buf.Clone();
			}

            char curChar;
			for (k = 0; k < bufLen; k++) {
				curChar = buf[k];
				if('A' <= curChar && curChar <= 'Z')
					buf[k] = (char)('a' + (curChar - 'A'));
			}

			maxLevel = 0;
			for (k = 0; k < MAX_TAG_LEVELS; k++) siblingTag[k] = "";
			// Starting at -1 puts the first opening tag on level 0.
			level = -1;

			for (i = 0; i < bufLen; i++) {
                curChar = buf[i];
				// Comment markers are skipped whole, and nothing between them produces a record,
				// so '<!-- <b> -->' leaves the sequence unchanged.
				if (!inComment && curChar == '<' && i + 3 < bufLen && buf[i + 1] == '!' && buf[i + 2] == '-' && buf[i + 3] == '-') {
					inComment = true;
					i += 3;
					continue;
				} else if (inComment && curChar == '-' && i + 2 < bufLen && buf[i + 1] == '-' && buf[i + 2] == '>') {
					inComment = false;
					i += 2;
					continue;
				}

				if (inComment) continue;

				if (curTagIsScript) {
					if (!inCmntLine && !inCmntBlock) {
						if (curChar == '/' && i + 1 < bufLen && buf[i + 1] == '/') {
							inCmntLine = true;
							i++;
							continue;
						}
						if (curChar == '/' && i + 1 < bufLen && buf[i + 1] == '*') {
							inCmntBlock = true;
							i++;
							continue;
						}
					}

					// A line comment ends only at a CR LF pair; a lone LF keeps it open.
					if (inCmntLine && curChar == '\r' && i + 1 < bufLen && buf[i + 1] == '\n')
						inCmntLine = false;

					if (inCmntBlock && curChar == '*' && i + 1 < bufLen && buf[i + 1] == '/') {
						inCmntBlock = false;
						i++;
						continue;
					}

					// On '</script' the flag clears and control falls through, so the closing tag
					// itself is parsed below.
					if (curChar == '<' && i + 7 < bufLen && buf[i + 1] == '/'
						&& buf[i + 2] == 's' && buf[i + 3] == 'c'
						&& buf[i + 4] == 'r' && buf[i + 5] == 'i'
						&& buf[i + 6] == 'p' && buf[i + 7] == 't'
						) curTagIsScript = false;
					else continue;
				}

				if (curChar != '<') {
					// Visible text directly inside a tr that has no open cell gets a fake td
					// opening, so loose row content is treated as a cell; spaces and control
					// characters do not trigger it.
					if (level >= 0 && siblingTag[level] == "tr" && curChar != ' ' && curChar >= ' ') {
						level++;
						siblingTag[level] = "td";
						seqFileTag = new hc.ClsSeqFileTag();

						seqFileTag.OrigTag = siblingTag[level];
						seqFileTag.TagBegin = true;
						seqFileTag.TagEnd = false;
						seqFileTag.level = level;
						seqFileTag.IsFakeTag = true;

						AddSeqFileTag(html, seqFileTag);
					}
					continue;
				}

				// GetCurTag returns the index of the closing '>' (or bufLen), so the loop's i++
				// resumes just after the tag.
				i = GetCurTag(html, buf, bufLen, i, out curTag, out beginTag, out endTag);

				// These elements take no closing tag, so each is marked as both opening and
				// closing, which leaves the level unchanged after it.
				if (curTag == "meta" || curTag == "!doctype" || curTag == "br" || curTag == "col" || curTag == "link") {
					beginTag = endTag = true;
				}

				if (beginTag && curTag == "script") {
					curTagIsScript = true;
				}
				if (endTag && curTag == "script") {
					curTagIsScript = false;
				}

				// A closing tag searches the open-tag stack downward. With no match it is treated
				// as self-contained, so the level is not disturbed. Otherwise each deeper open tag
				// gets a fake closing record and the level drops to the match: with html, body, p,
				// b open at levels 0-3, '</p>' emits a fake close for b at 3, then records '</p>'
				// at level 2.
				if (endTag && !beginTag) {
					for (level2 = level; level2 >= 0; level2--) if (siblingTag[level2] == curTag) break;
					if (level2 < 0) beginTag = true;
					else {
						for (lastLevel = level; lastLevel > level2; lastLevel--) {
							seqFileTag = new hc.ClsSeqFileTag();

							seqFileTag.OrigTag = siblingTag[lastLevel];
							seqFileTag.TagBegin = false;
							seqFileTag.TagEnd = true;
							seqFileTag.level = lastLevel;
							seqFileTag.IsFakeTag = true;

							AddSeqFileTag(html, seqFileTag);
						}
						level = level2;
					}
				}

				j = html.TotalSeqFileTags - 1;
				// insert tr tags if necessary
				// some downloads does not add <tr> tag in table missing some tds
				if ("td,th".IndexOf(curTag) >= 0 && beginTag) {
					// A td or th gets a fake tr when there is no previous record, or when that
					// record is not an opening tr.
					bool addTR = false;
					if (j < 0) addTR = true;
					else if (html.SeqFileTag[j].TagEnd) addTR = true;
					else if (!html.SeqFileTag[j].TagBegin) addTR = true;
					else if (html.SeqFileTag[j].OrigTag != "tr") addTR = true;
					// Example: in '<tr><td>a</td><td>b' the second td follows the '</td>' record,
					// which would otherwise ask for a row; because it closes a cell of the same
					// name, both cells stay in one row.
					if (addTR && j > 0 && html.SeqFileTag[j].OrigTag == curTag && html.SeqFileTag[j].TagEnd) addTR = false;
					if (addTR) {
						level++;
						siblingTag[level] = "tr";
						seqFileTag = new hc.ClsSeqFileTag();

						seqFileTag.OrigTag = siblingTag[level];
						seqFileTag.TagBegin = true;
						seqFileTag.TagEnd = false;
						seqFileTag.level = level;
						seqFileTag.IsFakeTag = true;

						AddSeqFileTag(html, seqFileTag);
					}
				}

				// The level stops below MAX_TAG_LEVELS so siblingTag is never indexed past its
				// end; deeper tags share the last slot.
				if (beginTag && level + 1 < MAX_TAG_LEVELS) level++;
				// maxLevel bounds the per-level numbering pass that runs after the scan.
				if (level > maxLevel) maxLevel = level;
				// Only an open-only tag is pushed onto the stack; a self-contained tag is recorded
				// one level deeper but not remembered, so later closing tags cannot match it.
				if (beginTag && !endTag) {
					siblingTag[level] = curTag;
				}
				seqFileTag = new hc.ClsSeqFileTag();

				seqFileTag.OrigTag = curTag;
				seqFileTag.TagBegin = beginTag;
				seqFileTag.TagEnd = endTag;
				seqFileTag.level = level;

				// A closing tag is recorded at its own level and then pops it; the clamp keeps
				// stray closes from driving the level below the empty-stack value of -1.
				if (endTag) level--;
				if (level < -1) level = -1;
				AddSeqFileTag(html, seqFileTag);
			}

			// rearrange children and sibling counts
			// rearrange for each level
			// for each level from maxLevel to 0
			// for each seq file tag from 0 to html.totalseqfiletags-1
			// if level equals to current level then
			//      assgin new sibling count to fst sibling
			//      increase sibling count
			// otherwise if level equals to (level -1) & tag type is end tag then
			//      if current level as found then
			//          just add one last sibling count to level-up's ending tag
			//          ignore decreasing of sibling count and current level
			//          reset current level if current level was alone
			//      reset sib count
			// othersie if level is greater than current level doest take much effect, we can continue as regular
			int fstSiblingPos, siblingCount;
			bool currentLevelFound;
			bool isLastSeqFileTag;
			// For each level, deepest first, all records are walked. SiblingNum numbers the
			// records at that level and advances after each closing record, so an opening tag and
			// its close share a number. When the parent level closes, SiblingCount is written to
			// this level's records since the previous parent close. Example:
			// '<ul><li></li><li></li></ul>' gives the li records numbers 1,1,2,2 and SiblingCount
			// 2.
			for (level = maxLevel; level >= 0; level--) {
				siblingCount = 1;
				currentLevelFound = false;
				fstSiblingPos = -1;
				for (i = 0; i < html.TotalSeqFileTags; i++) {
					if (html.SeqFileTag[i].level == level) {
						// Level 0 has no parent close, so a level-0 record that is last in the
						// sequence triggers writing SiblingCount to every level-0 record.
						isLastSeqFileTag = level == 0 && i + 1 == html.TotalSeqFileTags;
						html.SeqFileTag[i].SiblingNum = siblingCount;
						if (html.SeqFileTag[i].TagEnd) siblingCount++;
						currentLevelFound = true;
						if (isLastSeqFileTag) {
							for (j = 0; j < html.TotalSeqFileTags; j++) {
								if (html.SeqFileTag[j].level != 0) continue;
								html.SeqFileTag[j].SiblingCount = siblingCount - 1;
							}
						}
						continue;
					}
					if (html.SeqFileTag[i].level == (level - 1) && html.SeqFileTag[i].TagEnd) {
						if (currentLevelFound) {
							for (j = fstSiblingPos + 1; j <= i; j++) {
								if (html.SeqFileTag[j].level != level) continue;
								html.SeqFileTag[j].SiblingCount = siblingCount - 1;
							}
						}
						fstSiblingPos = i;
						siblingCount = 1;
						if (level == -1) break;
						continue;
					}
					if (html.SeqFileTag[i].level > level) continue; // nothing much
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the tag starting at the '&lt;' at idx. Name characters are gathered up to the
		/// first space, '/' or '&gt;'; quoted sections are skipped, and any unquoted '/' sets
		/// TagEnd. TagBegin is set unless '/' directly follows '&lt;'. Example: '&lt;br/&gt;' gives
		/// 'br' with both flags, '&lt;/td&gt;' gives 'td' with only TagEnd. Returns the index of
		/// '&gt;' or BufLen.
		/// </summary>
		int GetCurTag(hc.ClsHtml html, char[] buf, int BufLen, int idx, out string tag, out bool TagBegin, out bool TagEnd)
		{
			// <hello (not expecting exact spaces)
			// leave <= <> <.. as plain test (these might be word delimiters)
			// reserve < /[A-Za-z!]
			// reserver < word
			// cut tags packed up with /
			int curTagLen = 0;
			bool curTagCmt = false, escDbl = false, escSgl = false;
			tag = "";
			TagBegin = TagEnd = false;
			char curChar;
			// A position not on '<' just advances by one.
			if (buf[idx] != '<') return idx + 1;
			if (idx + 1 < BufLen && buf[idx + 1] != '/') TagBegin = true;
			curTagCmt = false;
			curTagLen = 0;
			idx++;
			while (idx < BufLen) {
				curChar = buf[idx];
				if (escSgl && curChar == '\'') { escSgl = false; }
				else if (escDbl && curChar == '"') escDbl = false;
				else if (!escSgl && !escDbl) {
					if (!escDbl && curChar == '\'') escSgl = true;
					else if (!escSgl && curChar == '"') escDbl = true;
					else if (curChar == ' ' || curChar == '/' || curChar == '>') {
						if (!curTagCmt && curTagLen > 0) curTagCmt = true;
						if (curChar == '/') TagEnd = true;
						else if (curChar == '>') return idx;
					}
					else if (!curTagCmt) {
						tag += curChar;
						curTagLen++;
					}
				}
				idx++;
			}
			return idx;
		}

		/// <summary>
		/// Appends pSeqFileTag.Copy(), allocating 51 slots on first use and raising the capacity to
		/// one and a half times the count when it fills (50 becomes 75). Adding a fake record
		/// increments NumFakeTagsAhead on the nearest earlier real record, so each real tag counts
		/// the inferred tags that follow it.
		/// </summary>
		int AddSeqFileTag(hc.ClsHtml html, hc.ClsSeqFileTag pSeqFileTag)
		{
			if (html.SeqFileTag == null) {
				html.MaxSeqFileTags = 50;
				html.SeqFileTag = new hc.ClsSeqFileTag[html.MaxSeqFileTags + 1];
				html.TotalSeqFileTags = 0;
			}
			else if (html.TotalSeqFileTags >= html.MaxSeqFileTags) {
				html.MaxSeqFileTags = html.TotalSeqFileTags * 3 / 2;
				html.SeqFileTag = ReAlloc(html.SeqFileTag, html.MaxSeqFileTags);
			}

			int idx = html.TotalSeqFileTags;
			html.SeqFileTag[idx] = pSeqFileTag.Copy();
			html.TotalSeqFileTags++;

			int j ;
			if (pSeqFileTag.IsFakeTag) {
				for (j = idx - 1; j >= 0; j--) {
					if (!html.SeqFileTag[j].IsFakeTag) break;
				}
				if (j >= 0) html.SeqFileTag[j].NumFakeTagsAhead++;
			}

			return idx++;
		}

		/// <summary>
		/// On the first character of a source not read as 16-bit, EF BB BF marks UTF-8 and is
		/// consumed. If only EF matches, the two characters read ahead are pushed in reverse order,
		/// so the stack returns them in source order, and EF stays current.
		/// </summary>
		internal bool GetHtmlChar(hc.ClsHtml html)
		{
			bool FstChar = (html.FilePos == 0);
			if (!GetHtmlCharRaw(html)) return false;
			if (FstChar) {
				char fc = html.CurChar;
				if (fc == 0xEF && !html.IsUnicodeFile) {
					if (!GetHtmlCharRaw(html)) return false;
					char NxtChar = html.CurChar;
					if (!GetHtmlCharRaw(html)) return false;
					char CurChar = html.CurChar;
					if (NxtChar == 0xBB && CurChar == 0xBF) {
						html.IsUTF8 = true;
						if (!GetHtmlCharRaw(html)) return false;
					}
					else {
						PushHtmlChar(html);
						html.CurChar = NxtChar;
						PushHtmlChar(html);
						html.CurChar = fc;
					}
				}
			}
			// The tag sequence is built once, when the first character is read, before any
			// character-map translation.
			if (FstChar) ReadSeqFileTags(html);

			// With mapping on, codes below 256 are translated through DocCharMap; higher codes
			// pass through unchanged.
			if (e.UseCharMap) {
				if (html.CurChar < 256) {
					html.CurChar = e.DocCharMap[(int)html.CurChar];
				}
			}
			return true;
		}
		/// <summary>
		/// Pushed-back characters take priority. Stream input is decoded in chunks of up to
		/// html.text.Length characters into html.text, and FilePos counts characters handed out,
		/// not bytes.
		/// </summary>
		internal bool GetHtmlCharRaw(hc.ClsHtml html)
		{
			bool firstChar = html.FilePos == 0;
			if (html.StackLen > 0) {
				html.StackLen--;
				html.CurChar = html.stack[html.StackLen];
				html.FilePos++;
				return true;
			}
			html.eof = false;
			if (html.hFile != null) {
				if (html.TextIndex < html.TextLen) {
					html.CurChar = html.text[html.TextIndex];
					html.TextIndex++;
					html.FilePos++;
					return true;
				}
				bool textRead = false;
				// The first read probes two bytes: FF FE switches to 16-bit little-endian decoding
				// and is dropped; any other bytes become the first characters of the text.
				if (firstChar) {
					byte[] chars = new byte[2];
					int len = html.hFile.Read(chars, 0, chars.Length);
					if (!(len == 2 && chars[0] == 0xff && chars[1] == 0xfe)) {
						html.TextLen = len;
						for (int i = 0; i < html.TextLen; i++) html.text[i] = (char)chars[i];
						textRead = true;
					}
					else html.IsUnicodeFile = true;
				}
				if (!textRead) {
					byte[] cs;
					int j;
					if (html.IsUnicodeFile) {
						cs = new byte[html.text.Length * 2];
						html.TextLen = html.hFile.Read(cs, 0, html.text.Length * 2) / 2;
						// Each character is its low byte plus its high byte shifted left by 8, so
						// bytes 41 00 give 'A'.
						for (j = 0; j < html.TextLen; j++) html.text[j] = (char)((cs[2 * j + 1] << 8) + cs[2 * j]);
					}
					else {
						cs = new byte[html.text.Length];
						html.TextLen = html.hFile.Read(cs, 0, html.text.Length);
						for (j = 0; j < html.TextLen; j++) html.text[j] = (char)cs[j];
					}
				}
				if (html.TextLen == 0) {
					html.eof = true;
					return false;
				}
				html.TextIndex = 0;
				html.CurChar = html.text[html.TextIndex];
				html.TextIndex++;
				html.FilePos++;
				return true;
			}
			else {
				if (html.BufLen >= 0 && html.BufIndex >= html.BufLen) {
					html.eof = true;
					return false;
				}
				else {
					// A leading U+FEFF or U+FFFE in the buffer sets IsUnicodeString and is
					// skipped.
					if (html.BufIndex == 0 && (html.buf[0] == 0xFFFE || html.buf[0] == 0xFEFF)) {
						html.IsUnicodeString = true;
						html.BufIndex++;
					}

					html.CurChar = html.buf[html.BufIndex];
					html.BufIndex++;
					html.FilePos++;
					return true;
				}
			}

		}

		/// <summary>
		/// Opens a group level for html.CurWord, first closing an open li, dt or dd through a fake
		/// closing tag. The new level starts as a copy of its parent with spacing and counters
		/// reset, and the parent's ChildNum rises. A p arriving while the current group is already
		/// a p reuses that level instead of nesting.
		/// </summary>
		internal bool PushHtmlGroup(hc.ClsHtml html)
		{
			bool NewGrp = true;
			// The array grows to 50 levels past the current one before the increment below can run
			// past its end.
			if (html.GroupLevel + 1 >= e.MaxHtmlGroups) {
				e.MaxHtmlGroups = html.GroupLevel + 50;
				html.group = ReAlloc(html.group, e.MaxHtmlGroups + 1);
			}
			if (strcmpi(html.CurWord, "li") == 0) {
				if (html.group[html.GroupLevel].LiIsOpen) {
					// in case, <li> is not closed, first force to close it
					// we might do this from HTML from ms word files
					SetFakeTag(html, "li", false);
					ProcessHtmlControl(html, html.group, html.StackFont);
					ResetFakeTag(html);
				}
			}
			if (strcmpi(html.CurWord, "li") == 0) {
				if (html.group[html.GroupLevel].LiIsOpen) {
					// in case, <li> is not closed, first force to close it
					// we might do this from HTML from ms word files
					SetFakeTag(html, "li", false);
					ProcessHtmlControl(html, html.group, html.StackFont);
					ResetFakeTag(html);
				}
			}

			// dt or dd is closed only when the incoming word is found in 'dd,dt', so a new term or
			// definition ends the previous one.
			CloseElement(html, "dt", "dd,dt", true);
			CloseElement(html, "dd", "dd,dt", true);

			if (strcmpi(html.CurWord, html.group[html.GroupLevel].ControlWord) == 0) {
				// in case, <p> is not closed, first force to close it
				// we might do this from HTML from ms word files
				// but ignore in case of other opening controls
				if (strcmpi(html.CurWord, "p") == 0) NewGrp = false;
			}
			if (NewGrp) {
				html.GroupLevel++;
				if (html.GroupLevel > 0) html.group[html.GroupLevel] = html.group[html.GroupLevel - 1].Copy();
				html.group[html.GroupLevel].MarginRight = 0;
				html.group[html.GroupLevel].PaddingRight = 0;
				html.group[html.GroupLevel].ChildNum = 0;
				html.group[html.GroupLevel].NCount = 0;
				if (html.GroupLevel > 0) html.group[html.GroupLevel - 1].ChildNum++;
				html.group[html.GroupLevel].display = 0;
				html.group[html.GroupLevel].FirstCell = 0;
				html.group[html.GroupLevel].LastCell = 0;
				html.group[html.GroupLevel].SentIdLink = false;
			}
			html.group[html.GroupLevel].EleIsOpen = true;
			html.group[html.GroupLevel].ControlCount = 0;
			html.group[html.GroupLevel].IgnoredLevels = 0;
			html.group[html.GroupLevel].StyPropUsed = 0;
			html.group[html.GroupLevel].StyProp2Used = 0;
			html.group[html.GroupLevel].TextAftObject = false;
			html.group[html.GroupLevel].ParaAftObject = false;
			// these tags are legacy using these properties
			// as inline
			html.group[html.GroupLevel].InlineMargLeft = -1;
			html.group[html.GroupLevel].InlineMargRight = -1;
			html.group[html.GroupLevel].InlineMargTop = -1;
			html.group[html.GroupLevel].InlineMargBot = -1;
			html.group[html.GroupLevel].InlinePadLeft = -1;
			html.group[html.GroupLevel].InlinePadRight = -1;
			html.group[html.GroupLevel].InlinePadTop = -1;
			html.group[html.GroupLevel].InlinePadBot = -1;
			html.group[html.GroupLevel].MarginLeft = 0;
			html.group[html.GroupLevel].PaddingLeft = 0;
			html.group[html.GroupLevel].FirstIndent = 0;
			// The dd indent is set after the margin reset above, so it is not cleared.
			if (strcmpi(html.CurWord, "dd") == 0) html.group[html.GroupLevel].MarginLeft = ScrToTwipsX(40);
			return true;
		}
		/// <summary>
		/// Finds the innermost group whose ControlWord is ele and does nothing if there is none or
		/// it is already closed. With GroupBegin false it closes at once; otherwise only when
		/// html.CurWord is found in OpeningEles. Closing sends a fake end tag through
		/// ProcessHtmlControl and clears EleIsOpen so the group is not closed twice.
		/// </summary>
		internal bool CloseElement(hc.ClsHtml html, string ele, string OpeningEles, bool GroupBegin)
		{
			hc.ClsHtmlGroup[] htmlGroup = html.group;
			int level = html.GroupLevel;
			int l;
			bool ctrlFnd = false;
			for (l = level; l >= 0; l--) if (strcmpi(htmlGroup[l].ControlWord, ele) == 0) break;
			if (l < 0 || !htmlGroup[l].EleIsOpen) return true;
			// <dt> term1
			// <dt> term2
			// <dd> definition1
			if (GroupBegin) {
				if (OpeningEles.IndexOf(html.CurWord) >= 0) ctrlFnd = true;
			}
			else ctrlFnd = true;
			if (ctrlFnd) {
				SetFakeTag(html, ele, false);
				ProcessHtmlControl(html, html.group, html.StackFont);
				ResetFakeTag(html);
				html.group[l].EleIsOpen = false;
			}
			return true;
		}

		/// <summary>
		/// Pushes CurChar onto the LIFO stack that GetHtmlCharRaw reads first, and steps FilePos
		/// back so the re-read character is counted once; fails through PrintError when the stack
		/// is full.
		/// </summary>
		internal bool PushHtmlChar(hc.ClsHtml html)
		{
			if (html.StackLen >= html.stack.Length) return PrintError("Out of HTML character stack.", (int)(ErrTyp.Fatal));
			html.stack[html.StackLen] = html.CurChar;
			html.StackLen++;
			html.FilePos--;
			return true;
		}
	}
}
