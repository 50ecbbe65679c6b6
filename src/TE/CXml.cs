using System;
using COLORREF = System.Int32;

namespace CalvoTia.TE
{
    /// <summary>
    /// Reads numbering definitions, style properties, theme fonts and package relationships from
    /// word-processing XML into the editor's document model; each Do* handler is called once for an
    /// element's begin and once for its end.
    /// </summary>
    internal partial class CXml : COp
    {


		/// <summary>
		/// Merges the properties of the style the document calls id into the current group, but
		/// only where the group has not already set that property, so direct formatting read
		/// earlier wins over the style. Always returns true, even when id is out of range.
		/// </summary>
		bool AddXmlParaStyleProp(tc.ClsRtf rtf,int id)
		{
		int findex=0;

		tc.StrRtfGroup[] G=rtf.group;
		tc.StrRtfGroup g=GetRtfGroup(rtf);
		findex=rtf.GroupLevel; // for goto

 		if(id<0 || id>=g.MaxRtfSID)
 			goto CLEANUP;
 		// id arrives as the document's style index and is mapped through RtfSID to the editor's
 		// style slot; a negative entry means that style was never loaded.
 		id=g.RtfSID[id];
 		if(id<0)
 			goto CLEANUP;
 		if(id>=e.TotalSID)
 			goto CLEANUP;
		{
		int cm=e.StyleId[id].CharMask;
		// The group's char mask is saved before the style mask is OR-ed in, because
		// ApplyAddParaProp compares the style mask against the group's earlier mask to decide
		// whether each property is still free to take.
		int cs=G[findex].CharMask;
		G[findex].CharMask|=cm;
		int cmask=e.StyleId[id].style;
		cmask&=e.StyleId[id].StyleMask;
		// Only style bits the group has not already decided are added, so a bold or italic set
		// directly on the group is not overridden by the style.
		cmask&=~(G[findex].StyleMask);
		G[findex].style|=cmask;
		G[findex].StyleMask|=e.StyleId[id].StyleMask;
		// Add Char Props
		if(ApplyAddParaProp(cm,cs,CMASK_FONT))
			G[findex].TypeFace=e.StyleId[id].TypeFace;
		if(ApplyAddParaProp(cm,cs,CMASK_FONT_DB))
		G[findex].TypeFaceDB=e.StyleId[id].TypeFaceDB;
		if(ApplyAddParaProp(cm,cs,CMASK_FONT_HI))
			G[findex].TypeFaceHi=e.StyleId[id].TypeFaceHi;
		if(ApplyAddParaProp(cm,cs,CMASK_FONT_CS))
			G[findex].TypeFaceCs=e.StyleId[id].TypeFaceCs;
 		if(ApplyAddParaProp(cm,cs,CMASK_FSIZE))
 			G[findex].PointSize2=e.StyleId[id].TwipsSize/10;
		if(ApplyAddParaProp(cm,cs,CMASK_FCOLOR))
 			G[findex].TextColor=e.StyleId[id].TextColor;
		if(ApplyAddParaProp(cm,cs,CMASK_BCOLOR))
 			G[findex].TextBkColor=e.StyleId[id].TextBkColor;
		if(ApplyAddParaProp(cm,cs,CMASK_ULCOLOR))
 			G[findex].UlineColor=e.StyleId[id].UlineColor;
		if(ApplyAddParaProp(cm,cs,CMASK_EXPAND))
 			G[findex].expand=e.StyleId[id].expand;
		if(ApplyAddParaProp(cm,cs,CMASK_OFFSET))
 			G[findex].offset=e.StyleId[id].offset;
		if(ApplyAddParaProp(cm,cs,CMASK_CHAR_SCALE))
 			G[findex].CharScaleX=e.StyleId[id].CharScaleX;
		if(ApplyAddParaProp(cm,cs,CMASK_LANG))
 			G[findex].lang=e.StyleId[id].lang;
		// Add Para Props
		int pm=e.StyleId[id].ParaMask;
		int pm2=e.StyleId[id].ParaMask2;
		// As with the char masks, the group's paragraph masks are saved before the style masks are
		// merged, so the checks below still see which properties were set before the style.
		int gpm=G[findex].ParaMask;
		int gpm2=G[findex].ParaMask2;
		G[findex].ParaMask|=pm;
		G[findex].ParaMask2|=pm2;
		if(ApplyAddParaProp(pm,gpm,PMASK_LEFT_INDENT))
			G[findex].LeftIndent=e.StyleId[id].LeftIndentTwips;
		if(ApplyAddParaProp(pm,gpm,PMASK_RIGHT_INDENT))
			G[findex].RightIndent=e.StyleId[id].RightIndentTwips;
		if(ApplyAddParaProp(pm,gpm,PMASK_FIRST_INDENT))
			G[findex].FirstIndent=e.StyleId[id].FirstIndentTwips;
		if(ApplyAddParaProp(pm,gpm,PMASK_ALIGNMENT))
			{
			// The alignment bits are cleared before the style's alignment is copied, so that only
			// one justification is left set.
			tc.ResetUintFlag(ref G[findex].flags,(uint)(RTE_LEFT_JUSTIFIED|RTE_CENTER_JUSTIFIED|RTE_RIGHT_JUSTIFIED|RTE_JUSTIFIED));
            G[findex].flags|=e.StyleId[id].ParaFlags&(RTE_LEFT_JUSTIFIED|RTE_CENTER_JUSTIFIED|RTE_RIGHT_JUSTIFIED|RTE_JUSTIFIED);
			}
		if(ApplyAddParaProp(pm,gpm,131072))
			G[findex].flags|=e.StyleId[id].ParaFlags&1048576;
		if(ApplyAddParaProp(pm,gpm,16))
			G[findex].flags|=e.StyleId[id].ParaFlags&16384;
		if(ApplyAddParaProp(pm,gpm,32))
			G[findex].flags|=e.StyleId[id].ParaFlags&32768;
		if(ApplyAddParaProp(pm,gpm,PMASK_BOX))
			{
			G[findex].flags|=e.StyleId[id].ParaFlags&PARA_BOX;
			G[findex].ParaBorderColor=e.StyleId[id].ParaBorderColor;
			}
		if(ApplyAddParaProp(pm,gpm,PMASK_RTLPARA))
			{
			tc.ResetUintFlag(ref G[findex].pflags,0x0020);
			G[findex].pflags|=e.StyleId[id].pflags&0x0020;
			}		
		if(ApplyAddParaProp(pm,gpm,PMASK_KEEPWNEXT))
			{
			tc.ResetUintFlag(ref G[findex].pflags,0x0040);
			G[findex].pflags|=e.StyleId[id].pflags&0x0040;
			}		
		if(ApplyAddParaProp(pm,gpm,PMASK_SHADING))
			G[findex].ParShading=e.StyleId[id].shading;
		if(ApplyAddParaProp(pm,gpm,PMASK_FLOW))
			G[findex].flow=e.StyleId[id].ParaFlow;
		if(ApplyAddParaProp(pm,gpm,PMASK_SPACE_BEFORE))
			{
			G[findex].SpaceBefore=e.StyleId[id].SpaceBefore;
			tc.ResetUintFlag(ref G[findex].flags,(uint)RTE_SPACE_BEFORE);
			if(True(e.StyleId[id].ParaFlags&RTE_SPACE_BEFORE))
				G[findex].flags|=RTE_SPACE_BEFORE;
			}
		if(ApplyAddParaProp(pm,gpm,PMASK_SPACE_AFTER))
			{
			G[findex].SpaceAfter=e.StyleId[id].SpaceAfter;
			tc.ResetUintFlag(ref G[findex].flags,(uint)RTE_SPACE_AFTER);
			if(True(e.StyleId[id].ParaFlags&RTE_SPACE_AFTER))
				G[findex].flags|=RTE_SPACE_AFTER;
			}
		if(ApplyAddParaProp(pm,gpm,PMASK_SPACE_BETWEEN))
			G[findex].SpaceBetween=e.StyleId[id].SpaceBetween;
		if(ApplyAddParaProp(pm,gpm,PMASK_SPACE_LINE))
			G[findex].LineSpacing=e.StyleId[id].LineSpacing;
		// Right-to-left is added whenever the style has it, without checking the mask, so a style
		// can turn it on but never turn it off.
		if(True(e.StyleId[id].ParaFlags&RTE_RIGHTTOLEFT))
			G[findex].flags|=RTE_RIGHTTOLEFT;
		if(ApplyAddParaProp(pm,gpm,PMASK_BCOLOR))
			{
			G[findex].ParaBkColor=e.StyleId[id].ParaBkColor;
			}
		if(ApplyAddParaProp(pm,gpm,PMASK_OUTLINE_LEVEL))
 			G[findex].OutlineLevel=e.StyleId[id].OutlineLevel;
		if(ApplyAddParaProp(pm,gpm,PMASK_LIST_NUM))
 			G[findex].RtfLs=e.StyleId[id].RtfLs;
		if(ApplyAddParaProp(pm,gpm,PMASK_LIST_LEVEL))
 			G[findex].ListLvl=e.StyleId[id].lvl;
		if(ApplyAddParaProp(pm,gpm,PMASK_TABS))
			{
			int TabId=e.StyleId[id].TabId;
			// The tab stops are copied so the group does not share one tab entry with the style.
			G[findex].tab=e.TerTab[TabId].Copy();
			}
		// List properties are applied after the list number and level are copied above. ParaMask
		// is restored afterwards so that setting up the list group does not permanently change
		// which properties count as set.
		if(ApplyAddParaProp(pm,gpm,PMASK_LIST_NUM))
			{
			int tm=G[findex].ParaMask;
			G[findex].ParaMask|=pm;
			AddXmlListParaPropsToGroup(rtf,G[findex].RtfLs,G[findex].ListLvl);
			G[findex].ParaMask=tm;
			}
		if(ApplyAddParaProp(pm,gpm,PMASK_FRAME))
 			{
 			G[findex].ParaFrameInfo.x=e.StyleId[id].x;
 			G[findex].ParaFrameInfo.y=e.StyleId[id].y;
 			G[findex].ParaFrameInfo.width=e.StyleId[id].width;
 			G[findex].ParaFrameInfo.height=e.StyleId[id].height;
 			G[findex].ParaFrameInfo.DistFromTextLeft=e.StyleId[id].DistFromTextLeft;
 			G[findex].ParaFrameInfo.DistFromTextRight=e.StyleId[id].DistFromTextRight;
 			G[findex].ParaFrameInfo.DistFromTextTop=e.StyleId[id].DistFromTextTop;
 			G[findex].ParaFrameInfo.DistFromTextBot=e.StyleId[id].DistFromTextBot;

 			G[findex].ParaFrameInfo.ZOrder=e.StyleId[id].ZOrder;
 			G[findex].FrmFlags=e.StyleId[id].FrmFlags;
 			G[findex].FrmFlags2=e.StyleId[id].FrmFlags2;
 			}
		}
CLEANUP:
		return(true);
		}





	/// <summary>
	/// Replaces typeface with the theme's major or minor font named by theme; any other theme name
	/// leaves typeface as it was. The mask argument is not read.
	/// </summary>
	internal	bool SetXmlThemeFont(tc.ClsRtf rtf,ref string typeface,string theme,int mask)
        {
        if(strcmpi(theme,"majorAnsi")==0)
            typeface=rtf.MajorFont.TypeFace;
        else if(strcmpi(theme,"minorAnsi")==0)
            typeface=rtf.MinorFont.TypeFace;
        if(strcmpi(theme,"majorBidi")==0)
            typeface=rtf.MajorFont.TypeFaceCS;
        else if(strcmpi(theme,"minorBidi")==0)
            typeface=rtf.MinorFont.TypeFaceCS;
        // The East Asian face is used only when it is non-empty; otherwise typeface keeps the
        // value it already had.
        if(strcmpi(theme,"majorEastAsia")==0 && rtf.MajorFont.TypeFaceEA!=null && rtf.MajorFont.TypeFaceEA.Length>0)
            typeface=rtf.MajorFont.TypeFaceEA;
        else if(strcmpi(theme,"minorEastAsia")==0 && rtf.MinorFont.TypeFaceEA!=null && rtf.MinorFont.TypeFaceEA.Length>0)
            typeface=rtf.MinorFont.TypeFaceEA;
        if(strcmpi(theme,"majorHAnsi")==0)
            typeface=rtf.MajorFont.TypeFace;
        else if(strcmpi(theme,"minorHAnsi")==0)
            typeface=rtf.MinorFont.TypeFace;


		return(true);
		}





	/// <summary>
	/// Handles the numbering part. Each abstractNum and num element opens a nested group flagged
	/// GF_ABSTRACT_NUM or GF_NUM, and later elements are routed to the handler for that flag.
	/// </summary>
	internal	bool DoXmlListTable(tc.ClsRtf rtf,bool begin,string ele,int EleLen)
		{
		tc.StrRtfGroup[] g=rtf.group;
		int index=rtf.GroupLevel;
string ss;

		if(!begin && XmlCmp(ele,EleLen,"w:lists"))
			{
			// GroupLevel is never taken below zero, so an unmatched end tag cannot underflow the
			// group stack.
			if(rtf.GroupLevel>0) rtf.GroupLevel--;
			rtf.ListRead=true;
			CheckXmlGroupEnd(rtf,GF_LISTTABLE,0,"lists");
			return(true);
			}
		if(True(g[index].XmgFlags&GF_ABSTRACT_NUM))
			return(DoXmlListDef(rtf,begin,ele,EleLen));
		else if(True(g[index].XmgFlags&GF_NUM))
			return(DoXmlListOr(rtf,begin,ele,EleLen));
		else if(XmlCmp(ele,EleLen,"w:abstractNum"))
			{
			if(begin)
				{
				// When the group stack is full, nothing is pushed and the flag is set on the
				// current group; the later end tag then pops one level below it.
				if(rtf.GroupLevel+1<MAX_RTF_GROUPS)
					{rtf.GroupLevel++;
					rtf.group[rtf.GroupLevel]=rtf.group[rtf.GroupLevel-1].Copy();
					index=rtf.GroupLevel;
					}

				tc.StrList list;
				list=new tc.StrList();
				// CurListLevel is reset so that the first lvl element read fills level 0.
				list=list.init();
				list.InUse=true;
				rtf.CurListLevel=-1;
				if(XmlAttrib(rtf,"abstractNumId",out ss))
					list.id=ToInt(ss);
				if(XmlAttribQ(rtf,"w15:restartNumberingAfterBreak",out ss))
					if(strcmpi(ss,"1")==0 || strcmpi(ss,"true")==0)
						list.flags|=1;
				rtf.RtfList=list.Copy();
				g[index].XmgFlags|=GF_ABSTRACT_NUM;
				}
			else
				{
				if(rtf.GroupLevel>0) rtf.GroupLevel--;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:num"))
			{
			if(begin)
				{
				if(rtf.GroupLevel+1<MAX_RTF_GROUPS)
					{rtf.GroupLevel++;
					rtf.group[rtf.GroupLevel]=rtf.group[rtf.GroupLevel-1].Copy();
					index=rtf.GroupLevel;
					}

				tc.StrListOr listor;
				listor=new tc.StrListOr();
				listor=listor.init();
				listor.InUse=true;
				rtf.CurListLevel=-1;
				if(XmlAttrib(rtf,"numId",out ss))
					listor.RtfLs=ToInt(ss);
				rtf.RtfListOr=listor.Copy();
				g[index].XmgFlags|=GF_NUM;
				}
			else
				{
				if(rtf.GroupLevel>0) rtf.GroupLevel--;
				}
			}
		return(true);
		}







	/// <summary>
	/// Builds rtf.RtfList from the children of an abstractNum. The list is edited as a copy and
	/// written back at the end, and on the closing tag it is stored in a free list slot.
	/// </summary>
	internal	bool DoXmlListDef(tc.ClsRtf rtf,bool begin,string ele,int EleLen)
		{
		tc.StrRtfGroup[] g=rtf.group;
		int index=rtf.GroupLevel;
		int i2;
tc.StrList list=rtf.RtfList.Copy();
string ss;

		if(!begin && (XmlCmp(ele,EleLen,"w:abstractNum") ) )
			{
			if(list.name==null)
				{
				list.name="";
				}
			int slot;
			// A false result, given when no list slot is free, leaves the group level un-popped.
			if((slot=this.GetListSlot())<0)
				return(false);

			e.list[slot]=list.Copy();
			if(rtf.GroupLevel>0) rtf.GroupLevel--;
			CheckXmlGroupEnd(rtf,GF_ABSTRACT_NUM,0,"abstractNum");
			return(true);
			}
		if(True(g[index].XmgFlags&GF_ANUM_LEVEL))
			return(DoXmlListLevel(rtf,begin,ele,EleLen));
		if(XmlCmp(ele,EleLen,"w:name"))
			{
			//<w:name val="ListParagraphRtl"/>
			if(begin && XmlAttrib(rtf,"val",out ss))
				{
				list.name=ss;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:numStyleLink"))
			{
			//<w:numStyleLink val="a"/>
			if(begin && XmlAttrib(rtf,"val",out ss))
				{
				list.ListStyleName=ss;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:styleLink"))
			{
			//<w:styleLink val="message-header"/>
			if(begin && XmlAttrib(rtf,"val",out ss))
				{
				list.StyleName=ss;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:multiLevelType"))
			{
			if(begin && XmlAttrib(rtf,"val",out ss))
			{
			if(strcmpi(ss,"SingleLevel")==0)
				{
				list.LevelCount=1;
				}
			else
				{
				// Any multiLevelType other than SingleLevel is given 9 levels. The array has one
				// extra entry beyond LevelCount.
				list.LevelCount=9;
				}
			// set count
			list.level=new tc.StrListLevel[list.LevelCount+1];
			for(i2=0;i2<list.level.Length;i2++)
                {
				list.level[i2]=new tc.StrListLevel().init();
                }
			}
			}
		else if(XmlCmp(ele,EleLen,"w:nsid"))
			{
			if(begin && XmlAttrib(rtf,"val",out ss))
				{
				list.TmplId=HexToDec(ss);
				}
			}
		else if(XmlCmp(ele,EleLen,"w:lvl"))
			{
			if(begin)
			{
			if(rtf.GroupLevel+1<MAX_RTF_GROUPS)
				{rtf.GroupLevel++;
				rtf.group[rtf.GroupLevel]=rtf.group[rtf.GroupLevel-1].Copy();
				index=rtf.GroupLevel;
				}

				// A lvl element that comes with no multiLevelType gets one level by default; a
				// second lvl then widens the list to 9 levels.
				if(list.LevelCount==0)
				{
				list.LevelCount=1;
				list.level=new tc.StrListLevel[2];
				}
			if(list.LevelCount==1 && (rtf.CurListLevel+1)>0)
				{
				list.LevelCount=9;
				list.level=ReAlloc(list.level,9+1);
				}
			if((rtf.CurListLevel+1)<list.LevelCount)
				{
				rtf.CurListLevel++;
				// zero it
				list.level[rtf.CurListLevel]=new tc.StrListLevel().init();
				rtf.pListLevel=list.level[rtf.CurListLevel].Copy();
				}
			else
				{
				// Levels beyond LevelCount are marked so that DoXmlListLevel ignores their
				// contents.
				g[index].XmgFlags|=GF_MAX_LIST_LEVELS;
				}
			g[index].XmgFlags|=GF_ANUM_LEVEL;
			}
			else
			{
			if(rtf.CurListLevel>=0 && list.level!=null && rtf.CurListLevel<list.level.Length)
				list.level[rtf.CurListLevel]=rtf.pListLevel.Copy();
			if(rtf.GroupLevel>0) rtf.GroupLevel--;
			}
			}
		rtf.RtfList=list.Copy();
		return(true);
		}







	/// <summary>
	/// Builds rtf.RtfListOr, a num entry that points to an abstract list and holds per-level
	/// overrides. On the closing tag it is stored and registered in the Ls translation table.
	/// </summary>
	internal	bool DoXmlListOr(tc.ClsRtf rtf,bool begin,string ele,int EleLen)
		{
		tc.StrRtfGroup[] g=rtf.group;
		int index=rtf.GroupLevel;
string ss;

tc.StrListOr listor=rtf.RtfListOr.Copy();
int i;
		if(!begin && (XmlCmp(ele,EleLen,"w:num") ))
			{
			// When RtfInput is below 2, the search is skipped and i equals TotalListOr, which
			// forces a new slot. Otherwise an identical existing entry with no RtfLs is freed and
			// its slot is reused.
			if(e.RtfInput<2)
				i=e.TotalListOr;
			else
			for(i=0;i<e.TotalListOr;i++)
				{
				if(!e.ListOr[i].InUse)
					continue;
				if(e.ListOr[i].RtfLs>0)
					continue;
				if(IsSameListOr(e.ListOr[i],listor))
					{
					this.FreeListOr(i);
					break;
					}
				}
			if(i==e.TotalListOr)
				{
				if((i=this.GetListOrSlot())<0)
					return(false);
				}

			e.ListOr[i]=listor.Copy();
			SetXlateLs(rtf,listor.RtfLs,i);
			if(rtf.GroupLevel>0) rtf.GroupLevel--;
			CheckXmlGroupEnd(rtf,GF_NUM,0,"num");
			return(true);
			}
		if(True(g[index].XmgFlags&GF_ANUM_LEVEL))
			return(DoXmlListLevel(rtf,begin,ele,EleLen));

		if(XmlCmp(ele,EleLen,"w:abstractNumId"))
			{
			if(begin && XmlAttrib(rtf,"val",out ss))
				{
				int id=ToInt(ss);
				// The search starts at index 1. When no list matches the id, the last list is
				// used.
				for(i=1;i<e.TotalLists;i++)
					if(e.list[i].InUse && e.list[i].id==id)
						break;
				if(i==e.TotalLists)
					i=e.TotalLists-1;
				listor.ListIdx=i;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:lvl"))
			{
			if(begin)
				{
				if(rtf.GroupLevel+1<MAX_RTF_GROUPS)
					{rtf.GroupLevel++;
					rtf.group[rtf.GroupLevel]=rtf.group[rtf.GroupLevel-1].Copy();
					index=rtf.GroupLevel;
				rtf.pListLevel.flags|=16;
					if(True(g[index].XmgFlags&GF_LCVL_LEVEL))
						g[index].XmgFlags|=GF_ANUM_LEVEL;
					}

				}
			else
				{
				if(rtf.GroupLevel>0) rtf.GroupLevel--;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:startOverride"))
			{
				{
				/*
				<w:lvlOverride w:ilvl="7">
				<w:startOverride w:val="1"/>
				</w:lvlOverride>
				*/
				if(begin && XmlAttrib(rtf,"val",out ss))
					{
					int ival=ToInt(ss);
					rtf.pListLevel.flags|=1;
					rtf.pListLevel.start=ival;
					}
				}
			}
		else if(XmlCmp(ele,EleLen,"w:lvlOverride"))
			{
			int lvl;
			if(begin)
				{
				if(rtf.GroupLevel+1<MAX_RTF_GROUPS)
					{rtf.GroupLevel++;
					rtf.group[rtf.GroupLevel]=rtf.group[rtf.GroupLevel-1].Copy();
					index=rtf.GroupLevel;
					}
				// Each lvlOverride takes the level its ilvl names, or else the next one, adding level
				// slots up to it (9 at most). The level starts as a copy of the abstract list's level
				// at the same index when one exists.
				if(XmlAttrib(rtf,"ilvl",out ss))
					rtf.CurListLevel=ToInt(ss)-1;
				while(listor.LevelCount<9 && listor.LevelCount<rtf.CurListLevel+2)
					{
					listor.LevelCount++;
					if(listor.level==null)
						listor.level=new tc.StrListLevel[listor.LevelCount+1];
					else 
						listor.level=ReAlloc(listor.level,listor.LevelCount+1);
					}
				if((rtf.CurListLevel+1)<listor.LevelCount)
					{
					rtf.CurListLevel++;
					lvl=rtf.CurListLevel;
					if(listor.ListIdx>=0 && listor.ListIdx<e.TotalLists
						&& lvl<e.list[listor.ListIdx].LevelCount
						&& e.list[listor.ListIdx].level!=null
						&& lvl<e.list[listor.ListIdx].level.Length)
						listor.level[lvl]=e.list[listor.ListIdx].level[lvl].Copy();
					rtf.pListLevel=listor.level[lvl].Copy();
					g[index].XmgFlags|=GF_LCVL_LEVEL;
					}
				else
					{
					g[index].XmgFlags|=GF_MAX_LIST_LEVELS;
					}
				}
			else
				{
				lvl=rtf.CurListLevel;
				if(lvl>=0 && listor.level!=null && lvl<listor.level.Length)
					listor.level[lvl]=rtf.pListLevel.Copy();
				if(rtf.GroupLevel>0) rtf.GroupLevel--;
				}
			}
		rtf.RtfListOr=listor.Copy();

		return(true);
		}







	/// <summary>
	/// Reads one lvl element into rtf.pListLevel. Run properties are routed to the char formatter
	/// and paragraph properties to the para formatter by using the group flags.
	/// </summary>
	internal	bool DoXmlListLevel(tc.ClsRtf rtf,bool begin,string ele,int EleLen)
		{
		tc.StrRtfGroup[] g=rtf.group;
		int index=rtf.GroupLevel;
string ss;


		if(!begin && XmlCmp(ele,EleLen,"w:lvl"))
			{
			if(True(g[index].XmgFlags&GF_ABSTRACT_NUM))
				{
				if(rtf.CurListLevel>=0 && rtf.RtfList.level!=null && rtf.CurListLevel<rtf.RtfList.level.Length)
					rtf.RtfList.level[rtf.CurListLevel]=rtf.pListLevel.Copy();
				}
			else if(True(g[index].XmgFlags&GF_NUM))
				{
				if(rtf.CurListLevel>=0 && rtf.RtfListOr.level!=null && rtf.CurListLevel<rtf.RtfListOr.level.Length)
					rtf.RtfListOr.level[rtf.CurListLevel]=rtf.pListLevel.Copy();
				}
			if(rtf.GroupLevel>0) rtf.GroupLevel--;
			CheckXmlGroupEnd(rtf,GF_ANUM_LEVEL,0,"lvl");
			return(true);
			}

if(True(rtf.group[rtf.GroupLevel].XmgFlags&GF_MAX_LIST_LEVELS))
	return(true);
if(True(rtf.group[rtf.GroupLevel].XmgFlags&GF_TABLE_STYLE))
	return(DoXmlCharFmt(rtf,begin,ele,EleLen));
if(True(rtf.group[rtf.GroupLevel].XmgFlags&GF_STYLE))
	return(DoXmlParaFmt(rtf,begin,ele,EleLen));
// Changes are made to a copy that is written back at the end, so each element updates pListLevel
// on its own.
tc.StrListLevel cflevel=rtf.pListLevel.Copy();
		if(XmlCmp(ele,EleLen,"w:rPr"))
			{
			if(begin)
				{
				//<w:rPr><w:rFonts w:ascii="Wingdings" w:hAnsi="Wingdings"/></w:rPr>
				if(rtf.GroupLevel+1<MAX_RTF_GROUPS)
					{rtf.GroupLevel++;
					rtf.group[rtf.GroupLevel]=rtf.group[rtf.GroupLevel-1].Copy();
					index=rtf.GroupLevel;
					}
				InitXmlRunProps(rtf);
				g[index].XmgFlags|=GF_TABLE_STYLE;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:pPr"))
			{
			// <w:pPr><w:tabs><w:tab w:val="num" w:pos="720"/><w:tab w:val="num" w:pos="1440"/>
			// <w:tab w:val="num" w:pos="2160"/></w:tabs><w:ind w:left="2160" w:hanging="360"/>
			// </w:pPr>

			if(begin)
				{
				g[index].XmgFlags|=GF_STYLE;
				g[index].XmgFlags3|=1;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:start"))
			{
			// <w:start w:val="3"/>
			if(begin && XmlAttrib(rtf,"val",out ss))
				cflevel.start=ToInt(ss);
			}
		else if(XmlCmp(ele,EleLen,"w:numFmt"))
			{
			if(begin && XmlAttrib(rtf,"val",out ss))
			if(strcmpi(ss,"bullet")==0)
				cflevel.NumType=NUMBER_BULLET;
			else if(strcmpi(ss,"decimal")==0)
				cflevel.NumType=NUMBER_ARABIC;
			else if(strcmpi(ss,"upperRoman")==0)
				cflevel.NumType=NUMBER_UPPER_ROMAN;
			else if(strcmpi(ss,"lowerRoman")==0)
				cflevel.NumType=NUMBER_LOWER_ROMAN;
			else if(strcmpi(ss,"upperLetter")==0)
				cflevel.NumType=NUMBER_UPPER_LETTER;
			else if(strcmpi(ss,"lowerLetter")==0)
				cflevel.NumType=NUMBER_LOWER_LETTER;
			else if(strcmpi(ss,"ordinal")==0)
				cflevel.NumType=NUMBER_ORD;
			else if(strcmpi(ss,"cardinal")==0)
				cflevel.NumType=NUMBER_CARDTEXT;
			else if(strcmpi(ss,"cardinalText")==0)
				cflevel.NumType=NUMBER_CARDTEXT;
			else if(strcmpi(ss,"ordinalText")==0)
				cflevel.NumType=NUMBER_ORDTEXT;
			else if(strcmpi(ss,"japaneseLegal")==0)
				cflevel.NumType=NUMBER_KANJI;
			else if(strcmpi(ss,"japaneseCounting")==0)
				cflevel.NumType=NUMBER_KANJI_DIG;
			else if(strcmpi(ss,"japaneseDigitalTenThousand")==0)
				cflevel.NumType=NUMBER_KANJI;
			else if(strcmpi(ss,"chineseCounting")==0)
				cflevel.NumType=NUMBER_KANJI_DIG;
			else if(strcmpi(ss,"chineseCountingThousand")==0)
				cflevel.NumType=NUMBER_KANJI_DIG;
			else if(strcmpi(ss,"chineseLegalSimplified")==0)
				cflevel.NumType=NUMBER_KANJI_DIG;
			else if(strcmpi(ss,"decimalZero")==0)
				cflevel.NumType=NUMBER_ARABIC_DB;
			else if(strcmpi(ss,"none")==0)
				cflevel.NumType=NUMBER_NONE;
			else
				cflevel.NumType=NUMBER_ARABIC;
			}

		else if(XmlCmp(ele,EleLen,"w:suff"))
			{
//    <w:suff w:val="space"/>
//    <w:suff w:val="nothing"/>
			if(begin && XmlAttrib(rtf,"val",out ss))
				{
				// CharAft values: 0 means tab, 1 means space and 2 means nothing.
				if(strcmpi(ss,"Tab")==0)
					cflevel.CharAft=0;
				else if(strcmpi(ss,"Space")==0)
					cflevel.CharAft=1;
				else if(strcmpi(ss,"Nothing")==0)
					cflevel.CharAft=2;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:lvlRestart"))
			{
		//<w:lvlRestart w:val="0"/>
			if(begin && !XmlAttribVal(rtf))
				cflevel.flags|=0x0020;
			}
		else if(XmlCmp(ele,EleLen,"w:isLgl"))
			{
			if(begin)
				{
				if(XmlAttrib(rtf,"val",out ss))
					{
					if(strcmpi(ss,"on")==0)
						cflevel.flags|=0x0008;
					}
				else
					cflevel.flags|=0x0008;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:legacy"))
			{
			//<w:legacy w:legacy="1" w:legacyIndent="0" w:legacySpace="0"/>
			if(begin && XmlAttrib(rtf,"legacy",out ss))
				{
				if(strcmpi(ss,"on")==0)
					cflevel.flags|=0x0002;
				}
			}
		else if(XmlCmp(ele,EleLen,"w:lvlText"))
			{
//<w:lvlText w:val="%1)"/>
//    <w:lvlText w:val="%1."/>
//    <w:lvlText w:val="&#61623;"/>
string ms;
			if(begin && XmlAttrib(rtf,"val",out ms))
				{
				
				int j=ms.Length;
				int i,k;
				// text[0] holds the length and the characters follow from index 1, with at most 48
				// kept. A %n placeholder becomes the level index n-1, limited to 0..8; for
				// example, "%1." becomes 0 followed by '.'.
				for(i=0,k=1;i<j && k<49;i++,k++)
					{
					if((ms[i]=='%') && ((i+1)<j))
						{
						cflevel.text[k]=(char)(ms[i+1]-49);
						if(cflevel.text[k] < 0) cflevel.text[k]=(char)0;
						if(cflevel.text[k] > 8) cflevel.text[k] = (char)8;
						i++;
						}
					else
						cflevel.text[k]=(char)ms[i];
					}
                cflevel.text[0] = (char)(k - 1);
				}
			}

		rtf.pListLevel=cflevel.Copy();
		return(true);
		}



	/// <summary>
	/// Records each package Relationship, mapping its Id to a path inside the package. When a theme
	/// part is found, it is parsed immediately so its fonts are available.
	/// </summary>
	internal	bool DoXmlRels(tc.ClsRtf rtf,bool begin,string ele,int EleLen)
		{
string target,type,m;
string refp=null;

if(begin && XmlCmp(ele,EleLen,"Relationship"))
{
if(XmlAttribQ(rtf,"Id",out target)
&& XmlAttribQ(rtf,"Target",out m))
	{
	type="";
	XmlAttribQ(rtf,"Type",out type);
	if(rtf.TotalXmlRels+1>rtf.MaxXmlRels)
		{
		// The array grows by about a quarter plus 10; for example, 40 entries grow to 60.
		rtf.MaxXmlRels=rtf.TotalXmlRels+rtf.TotalXmlRels/4+10;
		if(rtf.rels==null) 
			rtf.rels=new tc.StrXmlRels[rtf.MaxXmlRels + 1];
		else 
			rtf.rels=ReAlloc(rtf.rels,rtf.MaxXmlRels+1);
		}
	rtf.rels[rtf.TotalXmlRels].ResId=target;
	rtf.rels[rtf.TotalXmlRels].external=false;
	string sDummy;
	if(XmlAttribQ(rtf, "TargetMode", out sDummy))
	{
		if (strcmpi(sDummy, "External") == 0)
		{
			rtf.rels[rtf.TotalXmlRels].external = true;
		}
	}

	if(rtf.rels[rtf.TotalXmlRels].external)
		rtf.rels[rtf.TotalXmlRels].target=m;
	else
		{
		// Internal targets are made relative to the package root. A leading "/" is dropped, "../"
		// is stripped, and anything else is taken as relative to "word/".
		if(m.Length>0 && m[0]=='/')
			{
			rtf.rels[rtf.TotalXmlRels].target=m.Substring(1);
			}
		else if(m.Length>0 && m[0]=='#' && type.IndexOf("hyperlink") >= 0)
			{
			rtf.rels[rtf.TotalXmlRels].target=m;
			}
		else if (m.StartsWith("../"))
		{
				rtf.rels[rtf.TotalXmlRels].target = m.Substring(3);
		}
		else
			{
			rtf.rels[rtf.TotalXmlRels].target="word/";
			rtf.rels[rtf.TotalXmlRels].target+=m;
			}
		}

	XlateHexChars(ref rtf.rels[rtf.TotalXmlRels].target);

	if(rtf.rels[rtf.TotalXmlRels].target.IndexOf("word/theme/") >= 0)
		refp=rtf.rels[rtf.TotalXmlRels].target;


if(XmlAttribQ(rtf,"Type",out type))
	{
	if((type.IndexOf("customXml"))>=0)
		{
		rtf.rels[rtf.TotalXmlRels].CustomXML=true;

		m=rtf.rels[rtf.TotalXmlRels].target;
		int j=m.Length;
		if(m.EndsWith(".xml"))
			m=m.Substring(0,j-4);
		 j=m.Length;
		int i;
		// The trailing digits are moved behind "Props"; for example, "customXml/item1.xml" becomes
		// "customXml/itemProps1.xml".
		for(i=j-1;i>=0;i--)
			{
			if(m[i]<'0' || m[i]>'9')
				break;
			}
		string n=m.Substring(i+1);
		m=m.Substring(0,i+1);
		m += "Props";
		m += n;
		m=m+".xml";

		GetXmlFileItemAttrib(rtf,rtf.InputType,rtf.XmlInFile,rtf.XmlBuf,m,
		"ds","http://schemas.openxmlformats.org/officeDocument/2006/customXml",
		"ds:datastoreItem",
		"ds:itemID",out rtf.rels[rtf.TotalXmlRels].StoreItemId);

		if(rtf.rels[rtf.TotalXmlRels].StoreItemId==null)
			rtf.rels[rtf.TotalXmlRels].StoreItemId="";
		}
	}


	rtf.TotalXmlRels+=1;
	}

}
if(refp!=null)
	{
	// XmFile is switched to the theme file only while the theme is parsed, and is restored
	// afterwards.
	int oldFile=rtf.XmFile;
	rtf.XmFile=XMFILE_THEME;
	ProcessXmlInnerFile(rtf,rtf.InputType,rtf.XmlInFile,rtf.XmlBuf,refp,true);
	rtf.XmFile=oldFile;

    // Empty East Asian theme faces are given a default face, so that SetXmlThemeFont has a name to
    // use.
    if (rtf.MajorFont.TypeFaceEA == null || rtf.MajorFont.TypeFaceEA.Length == 0)
        rtf.MajorFont.TypeFaceEA = "SimSun";

    if (rtf.MinorFont.TypeFaceEA == null || rtf.MinorFont.TypeFaceEA.Length == 0)
        rtf.MinorFont.TypeFaceEA = "SimSun";
	}


		return(true);


		}



     
	}
    }
