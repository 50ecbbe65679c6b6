/*
 * Turns HTML colour text and charset declarations into values, and sets per-tag and style-rule
 * formatting on the current group of an HTML reader. OldExtractColor2 maps a colour name, an
 * rgb/rgba/hsl/hsla call or a hex code to a Color, and reports through IsColor whether the text
 * was recognised. SetCharSet reads a charset from content text and records a Windows charset code
 * in the shared e state. For two ISO charsets it also builds a 256-entry character map there.
 * SetStyleInfo resets html.group[CurGroup] and applies tag defaults through InitTagProps;
 * SetStyleInfo2 then scores every style rule against the element and its enclosing groups and
 * hands each match to ApplyStyle. TerminatePrevLine2 and SkipHtmlGroup close a paragraph or
 * consume words until the current group ends.
 */
namespace CalvoTia.HT {
using System;
using System.Drawing;
using sd = System.Drawing;
using tc=CalvoTia.TE.tc;

	internal partial class CIn:COp
	{
		//===============================================================
		// hexadecimal color - #FFFFFF, (decimal, decimal, decimal) and color name
		//===============================================================
        internal Color OldExtractColor2(string str,out bool IsColor)
		{
			// Scratch variables shared by all branches. i must still be 0 when the hex parser is
			// reached without a leading '#', because there it is the offset of the first digit.
			int	i=0,ch,j,ls,k,x,argbptr,argbend;
			// A new int array starts as all zeros, so a hex code with too few digits leaves its
			// unset channels at 0; the rgb and rgba branches preset 255 instead.
			int[] argb=new int[3];

			IsColor=false;
			// Trimming lets the prefix tests below look at str[0] directly, so leading spaces
			// before "rgb(" or '#' are tolerated.
			str=str.Trim();
			// Blank or whitespace-only input returns white with IsColor false, which also keeps
			// the str[0] test of the hex parser from running on an empty string.
			if(str=="")return tc.CLR_WHITE;
			// IsColor is true only while the name table is tried, so any name hit returns with it
			// set. Names are passed through ToColor, and some share a value, e.g. aqua and cyan,
			// fuchsia and magenta; transparent gives the same value as white. A name not in the
			// table falls through to the parsers below.
			IsColor=true;
            //=======================================================
            // COLOR NAMES
            //======================================================= 
			if(OurCmp(str,"aqua"))				return ToColor(0xffff00);
			else if(OurCmp(str,"black"))		return ToColor(0x000000);
			else if(OurCmp(str,"blue"))			return ToColor(0xff0000);
			else if(OurCmp(str,"fuchsia"))		return ToColor(0xff00ff);
			else if(OurCmp(str,"gray"))			return ToColor(0x808080);
			else if(OurCmp(str,"grayText"))		return ToColor(0x808080);
			else if(OurCmp(str,"darkgray"))		return ToColor(0xA9A9A9);
			else if(OurCmp(str,"darkslategray"))return ToColor(0x4F4F2F);
			else if(OurCmp(str,"lightgray"))	return ToColor(0xc0c0c0);
			else if(OurCmp(str,"green"))		return ToColor(0x008000);
			else if(OurCmp(str,"lime"))			return ToColor(0x00ff00);
			else if(OurCmp(str,"maroon"))		return ToColor(0x000080);
			else if(OurCmp(str,"navy"))			return ToColor(0x800000);
			else if(OurCmp(str,"olive"))		return ToColor(0x008080);
			else if(OurCmp(str,"purple"))		return ToColor(0x800080);
			else if(OurCmp(str,"red"))			return ToColor(0x0000ff);
			else if(OurCmp(str,"silver"))		return ToColor(0xc0c0c0);
			else if(OurCmp(str,"teal"))			return ToColor(0x808000);
			else if(OurCmp(str,"white"))		return ToColor(0xffffff);
			else if(OurCmp(str,"yellow"))		return ToColor(0x00ffff);
			else if(OurCmp(str,"aliceblue"))	return ToColor(0xfff8f0);
			else if(OurCmp(str,"aquamarine"))	return ToColor(0xd4ff7f);
			else if(OurCmp(str,"beige"))		return ToColor(0xdcf5f5);
			else if(OurCmp(str,"blanchedalmond"))return ToColor(0xcdebff);
			else if(OurCmp(str,"brown"))		return ToColor(0x2a2aa5);
			else if(OurCmp(str,"cadetblue"))	return ToColor(0xa09e5f);
			else if(OurCmp(str,"chocolate"))	return ToColor(0x1e69d2);
			else if(OurCmp(str,"cornflowerblue"))return ToColor(0xed9564);
			else if(OurCmp(str,"crimson"))		return ToColor(0x3614dc);
			else if(OurCmp(str,"darkblue"))		return ToColor(0x8b0000);
			else if(OurCmp(str,"darkgoldenrod"))return ToColor(0x0b86b8);
			else if(OurCmp(str,"darkgreen"))    return ToColor(0x006400);
			else if(OurCmp(str,"darkmagenta"))	return ToColor(0x8b008b);
			else if(OurCmp(str,"darkorange"))	return ToColor(0x008cff);
			else if(OurCmp(str,"darkred"))		return ToColor(0x00008b);
			else if(OurCmp(str,"darkseagreen"))return ToColor(0x8fbc8f);
			else if(OurCmp(str,"darkslategrey"))return ToColor(0x4F4F2F);
			else if(OurCmp(str,"darkviolet"))  return ToColor(0xd30094);
			else if(OurCmp(str,"deepskyblue"))	return ToColor(0xffbf00);
			else if(OurCmp(str,"dodgerblue"))  return ToColor(0xff901e);
			else if(OurCmp(str,"floralwhite"))	return ToColor(0xf0faff);
			else if(OurCmp(str,"gainsboro"))   return ToColor(0xdcdcdc);
			else if(OurCmp(str,"antiquewhite"))return ToColor(0xd7ebfa);
			else if(OurCmp(str,"azure"))		return ToColor(0xfffff0);
			else if(OurCmp(str,"bisque"))		return ToColor(0xc4e4ff);
			else if(OurCmp(str,"blueviolet"))  return ToColor(0xe22b8a);
			else if(OurCmp(str,"burlywood"))   return ToColor(0x87b8de);
			else if(OurCmp(str,"chartreuse"))  return ToColor(0x00ff7f);
			else if(OurCmp(str,"coral"))		return ToColor(0x507fff);
			else if(OurCmp(str,"cornsilk"))	return ToColor(0xdcf8ff);
			else if(OurCmp(str,"cyan"))		return ToColor(0xffff00);
			else if(OurCmp(str,"darkcyan"))	return ToColor(0x8b8b00);
			else if(OurCmp(str,"darkgrey"))	return ToColor(0xA9A9A9);
			else if(OurCmp(str,"darkkhaki"))	return ToColor(0x6bb7bd);
			else if(OurCmp(str,"darkolivegreen"))	return ToColor(0x2f6b55);
			else if(OurCmp(str,"darkorchid"))	return ToColor(0xcc3299);
			else if(OurCmp(str,"darksalmon"))	return ToColor(0x7a96e9);
			else if(OurCmp(str,"darkslateblue"))return ToColor(0x8b3d48);
			else if(OurCmp(str,"darkturquoise"))return ToColor(0xd1ce00);
			else if(OurCmp(str,"deeppink"))	return ToColor(0x9314ff);
			else if(OurCmp(str,"dimgrey"))		return ToColor(0x696969);
			else if(OurCmp(str,"firebrick"))	return ToColor(0x2222b2);
			else if(OurCmp(str,"forestgreen"))	return ToColor(0x228b22);
			else if(OurCmp(str,"ghostwhite"))	return ToColor(0xfff8f8);
			else if(OurCmp(str,"gold"))		return ToColor(0x00d7ff);
			else if(OurCmp(str,"greenyellow"))	return ToColor(0x2fffad);
			else if(OurCmp(str,"hotpink"))		return ToColor(0xb469ff);
			else if(OurCmp(str,"indigo"))		return ToColor(0x82004b);
			else if(OurCmp(str,"khaki"))		return ToColor(0x8ce6f0);
			else if(OurCmp(str,"lavenderblush"))return ToColor(0xf5f0ff);
			else if(OurCmp(str,"lemonchiffon"))	return ToColor(0xcdfaff);
			else if(OurCmp(str,"lightcoral"))	return ToColor(0x8080f0);
			else if(OurCmp(str,"lightgoldenrodyellow"))return ToColor(0xd2fafa);
			else if(OurCmp(str,"lightgrey"))	return ToColor(0xd3d3d3);
			else if(OurCmp(str,"lightsalmon"))	return ToColor(0x7aa0ff);
			else if(OurCmp(str,"lightskyblue"))	return ToColor(0xface87);
			else if(OurCmp(str,"lightsteelblue"))return ToColor(0xdec4b0);
			else if(OurCmp(str,"limegreen"))	return ToColor(0x32cd32);
			else if(OurCmp(str,"magenta"))		return ToColor(0xff00ff);
			else if(OurCmp(str,"mediumblue"))	return ToColor(0xcd0000);
			else if(OurCmp(str,"mediumpurple"))	return ToColor(0xdb7093);
			else if(OurCmp(str,"mediumslateblue"))return ToColor(0xee687b);
			else if(OurCmp(str,"mediumturquoise"))return ToColor(0xccd148);
			else if(OurCmp(str,"midnightblue"))	return ToColor(0x701919);
			else if(OurCmp(str,"mistyrose"))	return ToColor(0xe1e4ff);
			else if(OurCmp(str,"navajowhite"))	return ToColor(0xaddeff);
			else if(OurCmp(str,"olivedrab"))	return ToColor(0x238e6b);
			else if(OurCmp(str,"orangered"))	return ToColor(0x0045ff);
			else if(OurCmp(str,"goldenrod"))	return ToColor(0x20a5da);
			else if(OurCmp(str,"honeydew"))	return ToColor(0xf0fff0);
			else if(OurCmp(str,"indianred"))	return ToColor(0x5c5cCD);
			else if(OurCmp(str,"ivory"))		return ToColor(0xf0ffff);
			else if(OurCmp(str,"lavender"))	return ToColor(0xfae6e6);
			else if(OurCmp(str,"lawngreen"))	return ToColor(0x00fc7c);
			else if(OurCmp(str,"lightblue"))	return ToColor(0xe6d8ad);
			else if(OurCmp(str,"lightcyan"))	return ToColor(0xffffe0);
			else if(OurCmp(str,"lightgreen"))	return ToColor(0x90ee90);
			else if(OurCmp(str,"lightpink"))	return ToColor(0xc1b6ff);
			else if(OurCmp(str,"lightseagreen"))return ToColor(0xaab220);
			else if(OurCmp(str,"lightslategrey"))return ToColor(0x998877);
			else if(OurCmp(str,"lightyellow"))	return ToColor(0xe0ffff);
			else if(OurCmp(str,"linen"))		return ToColor(0xe6f0fa);
			else if(OurCmp(str,"mediumaquamarine"))return ToColor(0xaacd66);
			else if(OurCmp(str,"mediumorchid"))return ToColor(0xd355ba);
			else if(OurCmp(str,"mediumseagreen"))return ToColor(0x71b33c);
			else if(OurCmp(str,"mediumspringgreen"))return ToColor(0x9afa00);
			else if(OurCmp(str,"mediumvioletred"))return ToColor(0x8515c7);
			else if(OurCmp(str,"mintcream"))	return ToColor(0xfafff5);
			else if(OurCmp(str,"moccasin"))		return ToColor(0xb5e4ff);
			else if(OurCmp(str,"oldlace"))		return ToColor(0xe6f5fd);
			else if(OurCmp(str,"orange"))		return ToColor(0x00a5ff);
			else if(OurCmp(str,"orchid"))		return ToColor(0xd670da);
			else if(OurCmp(str,"palegoldenrod"))return ToColor(0xaae8ee);
			else if(OurCmp(str,"paleturquoise"))return ToColor(0xeeeeaf);
			else if(OurCmp(str,"papayawhip"))	return ToColor(0xd5efff);
			else if(OurCmp(str,"peru"))		return ToColor(0x3f85cd);
			else if(OurCmp(str,"plum"))		return ToColor(0xdda0dd);
			else if(OurCmp(str,"rosybrown"))	return ToColor(0x8f8fbc);
			else if(OurCmp(str,"saddlebrown"))	return ToColor(0x13458b);
			else if(OurCmp(str,"sandybrown"))	return ToColor(0x60a4f4);
			else if(OurCmp(str,"seashell"))	return ToColor(0xeef5ff);
			else if(OurCmp(str,"skyblue"))		return ToColor(0xebce87);
			else if(OurCmp(str,"slategrey"))	return ToColor(0x908070);
			else if(OurCmp(str,"springgreen"))	return ToColor(0x7fff00);
			else if(OurCmp(str,"tan"))			return ToColor(0x8cb4d2);
			else if(OurCmp(str,"tomato"))		return ToColor(0x4763ff);
			else if(OurCmp(str,"violet"))		return ToColor(0xee82ee);
			else if(OurCmp(str,"whitesmoke"))	return ToColor(0xf5f5f5);
			else if(OurCmp(str,"palegreen"))	return ToColor(0x98fb98);
			else if(OurCmp(str,"palevioletred"))return ToColor(0x9370DB);
			else if(OurCmp(str,"peachpuff"))	return ToColor(0xB9ADFF);
			else if(OurCmp(str,"pink"))		return ToColor(0xCBC0FF);
			else if(OurCmp(str,"powderblue"))	return ToColor(0xE6E0B0);
			else if(OurCmp(str,"royalblue"))	return ToColor(0xE16941);
			else if(OurCmp(str,"salmon"))		return ToColor(0x7280FA);
			else if(OurCmp(str,"seagreen"))	return ToColor(0x578B2E);
			else if(OurCmp(str,"sienna"))		return ToColor(0x2D52A0);
			else if(OurCmp(str,"slateblue"))	return ToColor(0xCD5A6A);
			else if(OurCmp(str,"snow"))		return ToColor(0xFAFAFF);
			else if(OurCmp(str,"steelblue"))	return ToColor(0xB48246);
			else if(OurCmp(str,"thistle"))		return ToColor(0xD8BFD8);
			else if(OurCmp(str,"turquoise"))	return ToColor(0xD0E040);
			else if(OurCmp(str,"wheat"))		return ToColor(0xB3DEF5);
			else if(OurCmp(str,"yellowgreen"))	return ToColor(0x32CD9A);
			else if(OurCmp(str,"transparent"))	return ToColor(0xffffff);

			//=========================
			// parse rgb and hsl(
			//==========================
			IsColor=false;
            // IsColor was reset to false above. Each functional form below sets it back to true,
            // as does a leading '#'. Bare text that matches nothing reaches the hex parser with
            // IsColor still false, even though a Color is still returned.
            if(str.Length>3 && str[0] == 'r' && str[1] == 'g' && str[2] == 'b' && str[3] == '(')
			{
				// Channels default to 255 before parsing. Each token runs up to the next ',' or
				// ')'. For "rgb(10,20,30)" the tokens are "10", "20" and "30", and argbptr moves
				// 4, 7, 10, 13.
				argb[0]=0xff;
				argb[1]=0xff;
				argb[2]=0xff;
				
				argbptr=4;
				argbend=str.Length;
				// Scanning stops at 50 characters whatever the string length, so components that
				// lie beyond that point are never read.
				if(argbend>50)argbend=50;

				for(ls=0;ls<3;ls++)
				{
					string token="";
					for(j=argbptr;j<argbend;j++)
					{
						ch=str[j];

						if(str[j]==',' || str[j]==')')break;
						token+=str[j];
					}
					// ToInt gets the raw token text, including any spaces around it. When a
					// component is missing, the scan starts at or beyond argbend and the token is
					// empty.
					argb[ls]=ToInt(token);
					token="";
					// Moves past the separator so the next token starts after it; if the scan
					// ended at argbend instead, this only pushes argbptr further past the end.
					argbptr=j+1;
				}
				
				IsColor=true;
				// Both bounds are clamped. The channels must be in 0..255 for
				// Color.FromArgb.
				if(argb[0]>255)	argb[0]=255;
				if(argb[1]>255)	argb[1]=255;
				if(argb[2]>255)	argb[2]=255;
				if(argb[0]<0)	argb[0]=0;
				if(argb[1]<0)	argb[1]=0;
				if(argb[2]<0)	argb[2]=0;

				// The three-argument Color.FromArgb builds an opaque colour, so alpha is always
				// 255 here.
				return Color.FromArgb(argb[0],argb[1],argb[2]);					
			}			
			else if(str.Length>4 && str[0] == 'r' && str[1] == 'g' && str[2] == 'b' && str[3] == 'a' && str[4] == '(')
			{
				argb[0]=0xff;		
				argb[1]=0xff;		
				argb[2]=0xff;		//	ffffff 0xff,0xff,0xff

				// Same three-channel scan as the rgb( branch, starting after the five-character
				// prefix; a fourth token is then read as alpha.
				argbptr=5;
				argbend=str.Length;
				if(argbend>50)argbend=50;
				for(ls=0;ls<3;ls++)
				{
					string token="";
					for(j=argbptr;j<argbend;j++)
					{
						ch=str[j];
						
						if(str[j]==',' || str[j]==')')break;
						token+=str[j];
					}
					argb[ls]=ToInt(token);
					token="";
					argbptr=j+1;
				}
				
				double alpha=1;
				string alphaToken="";
				for(j=argbptr;j<argbend;j++)
				{
					ch=str[j];
					
					if(str[j]==',' || str[j]==')')break;
					alphaToken+=str[j];
				}
				alpha=ToDouble(alphaToken);

				// Only the upper bound is applied to alpha; the channel clamps after blending keep
				// the final values in 0..255.
				if(alpha>1)alpha=1;

				if(alpha<1)
				for(ls=0;ls<3;ls++)
				{
					// The result is opaque, so transparency is emulated by blending each channel
					// with white: c*alpha + (1-alpha)*255. For rgba(0,0,0,0.5), each channel is 0
					// + 0.5*255 = 127.5, truncated to 127.
					argb[ls] = (int)((double)argb[ls]*alpha + (1-alpha) * 255);
				}
				
				IsColor=true;
				// Clamping runs after blending because an alpha below 0 can push a blended channel
				// above 255 or below 0.
				if(argb[0]>255)	argb[0]=255;
				if(argb[1]>255)	argb[1]=255;
				if(argb[2]>255)	argb[2]=255;
				if(argb[0]<0)	argb[0]=0;
				if(argb[1]<0)	argb[1]=0;
				if(argb[2]<0)	argb[2]=0;
				return Color.FromArgb(argb[0],argb[1],argb[2]);					
			}			
			else if(str.Length>3 && str[0] == 'h' && str[1] == 's' && str[2] == 'l' && str[3] == '(')
			{
			// Hue, saturation and lightness are collected as plain integers and passed unchanged
			// to HslToRgb; unit suffixes such as '%' are stripped, not interpreted.
			int h=0,s=0,l=0;

				argbptr=4;
				argbend=str.Length;
				if(argbend>50)argbend=50;
				for(ls=0;ls<3;ls++)
				{
					string token="";
					for(j=argbptr;j<argbend;j++)
					{
						ch=str[j];
						
						if(str[j]==',' || str[j]==')')break;
						token+=str[j];
					}
					k=token.Length;

					//ensure last character is digit eliminating % etc
					for(i=k-1;i>=0;i--)
					{
						ch=token[i];
						if(ch>='0' && ch<='9')break;
					}

					// If the token holds no digit, i ends at -1 and the token becomes empty.
					// Otherwise "100%" becomes "100". Only trailing non-digits are cut, so leading
					// spaces stay in the token given to ToInt.
					token=token.Substring(0,i+1);
					x=ToInt(token);

					if(ls==0)h=x;
					else if(ls==1)s=x;
					else if(ls==2)l=x;
					token="";
					argbptr=j+1;
				}
				
				IsColor=true;
				return HslToRgb(h,s,l);					
			}			
			else if(str.Length>4 && str[0] == 'h' && str[1] == 's' && str[2] == 'l' && str[3] == 'a' && str[4] == '(')
			{
			// Only the first three components are read, so text after the third separator is not
			// parsed and the result is the same as for the hsl( form.
			int h=0,s=0,l=0;

				argbptr=5;
				argbend=str.Length;
				if(argbend>50)argbend=50;
				for(ls=0;ls<3;ls++)
				{
					string token="";
					for(j=argbptr;j<argbend;j++)
					{
						ch=str[j];
						
						if(str[j]==',' || str[j]==')')break;
						token+=str[j];
					}
					k=token.Length;

					//ensure last character is digit eliminating % etc
					for(i=k-1;i>=0;i--)
					{
						ch=token[i];
						if(ch>='0' && ch<='9')break;
					}

					token=token.Substring(0,i+1);

					x=ToInt(token);

					if(ls==0)h=x;
					else if(ls==1)s=x;
					else if(ls==2)l=x;
					token="";
					argbptr=j+1;
				}
				IsColor=true;
				return HslToRgb(h,s,l);					
			}			
			//=========================
			// parse #FFFFFF
			//==========================
			if(str[0]=='#'){IsColor=true;	i=1;}
			// ls is the number of characters after the optional '#', and it selects the digit
			// layout. "#" alone gives 0, sets no channel and returns black with IsColor true.
			ls=str.Substring(i).Length;

			// Each channel takes two hex digits, so "#1A2B3C" gives 26, 43 and 60. The
			// three-digit form uses one doubled digit per channel.
			if(ls==3)
			{
				// Multiplying a single hex digit by 17 repeats it, e.g. "#a3f" gives 10*17 = 170,
				// 3*17 = 51 and 15*17 = 255.
				argb[0]=HexStrToDec(str.Substring(i),1)*17;
				argb[1]=HexStrToDec(str.Substring(i+1),1)*17;
				argb[2]=HexStrToDec(str.Substring(i+2),1)*17;
			}
			else if(ls>=2)argb[0]=HexStrToDec(str.Substring(i),2);
			if(ls>=4)argb[1]=HexStrToDec(str.Substring(i+2),2);
			if(ls>=6)argb[2]=HexStrToDec(str.Substring(i+4),2);
			
			if(argb[0]>255)	argb[0]=255;
			if(argb[1]>255)	argb[1]=255;
			if(argb[2]>255)	argb[2]=255;
						
			return Color.FromArgb(argb[0],argb[1],argb[2]);					
		}

        // UseParaSpacing - used for is paraspacing ON
        internal bool TerminatePrevLine(hc.ClsHtml html,bool UseParaSpacing)
		{
			// Closes the previous line and keeps a trailing space.
			return(TerminatePrevLine2(html,UseParaSpacing,false));
		}

        internal bool TerminatePrevLine2(hc.ClsHtml html,bool UseParaSpacing,bool DelLastSpc)
		{
			// Returns true at once when a paragraph has already ended, so repeated calls send no
			// second marker.
			if(html.ParaEnded)				return(true);

			// A trailing space, if asked for, and a pending line break are removed before the
			// marker is sent, so the paragraph marker from SendMarker follows the text directly;
			// SendMarker's result is returned unchanged.
			if(DelLastSpc)DelLastSpace(html);
			if(html.LineBreak)DelLastBreak(html,'\u000F');
			bool rc=SendMarker(html,e.ParaChar,UseParaSpacing);
			
			return(rc);
		}

            // assume already inside it now skip all chars til's its closed.
        internal int SkipHtmlGroup(hc.ClsHtml html)
		{
		int CurGroup=0;

			// The entry level is the stop point: the loop ends once a group end drops GroupLevel
			// below it, which means the group the caller was inside has closed.
			CurGroup=html.GroupLevel;

			while(true)
			{
				// Returns 1 when GetHtmlWord reports no further word, leaving GroupLevel where it
				// stands; a return of 0 means the group was closed.
				if(!GetHtmlWord(html))return(1);

				if(html.GroupEnd)
				{
					html.GroupLevel--;
					if(html.GroupLevel<CurGroup)
					{
					  break;					
					}
				}
			}
			// Keeps the level from staying negative when more group ends are read than levels
			// existed.
			if(html.GroupLevel<0)html.GroupLevel=0;
			return 0;
		}

        internal bool SaveGroupProps(hc.ClsHtml html,int CurGroup,bool save)
		{
		hc.ClsHtmlGroup[] group=html.group;

			return true;
		}

        //============================
        // see if we got charset, then is it one we can handle...NO if not change it
        //============================
        internal bool SetCharSet(hc.ClsHtml html, string content)
		{
		int i;
		int wcs;
		bool check_used=true;
		
			// Lower-casing makes the search for "charset" match any capitalisation in the content
			// text.
			content=content.ToLower();
			// Without the word charset nothing is changed. Every path of this method, including a
			// failed extraction, returns true.
			if((i=content.IndexOf("charset"))<0)return(true);						
			// Cleared before extraction, so a failed extraction leaves an empty name here rather
			// than the previous document's one. The value may follow either '=' or ':'.
			e.DocHtmlCharSet="";
			string param=content.Substring(i);
			if(!ExtractHtmlAttrib2(param,"charset",out e.DocHtmlCharSet,'=',':'))return(true);
			html.CharSetFound=true;
            //is it UTF-8?
            if (string.Compare(e.DocHtmlCharSet, "UTF-8", true) != 0) html.IsUTF8 = false;
			else html.IsUTF8=true;
            //=========
            // see if we can find it in our list
            //==========
			for(i=0;i<hc.TotalCharSets;i++)if(OurCmp(hc.HtmlCharSet[i] ,e.DocHtmlCharSet))
			{
				break;
			}

			// A charset not found in hc.HtmlCharSet maps to Windows charset 1. Otherwise the
			// WinCharSet entry at the same index is used, so the two hc arrays must stay in step.
			if(i==hc.TotalCharSets)	wcs=1;else wcs=hc.WinCharSet[i];
			// check_used stays true only when the Windows charset really changes. A move from 0 to
			// 1 is treated as no change.
			check_used=true;
			if(wcs==e.DocWinCharSet)check_used=false;
			if(wcs==1 && e.DocWinCharSet==0)check_used=false;
			e.DocWinCharSet=wcs;
			// The declared name is compared case-insensitively to pick a decode table for two ISO
			// charsets; any other name leaves the existing maps and flags untouched.
			if(0==strcmpi(e.DocHtmlCharSet,"iso-8859-2"))
			{
				// A fresh table is built on every call. Bytes 0 to 160 map to themselves, and 161
				// to 255 map to the listed characters. UseCharMapU then switches this map on; it
				// is separate from DocCharMap.
				e.DocCharMapU=new char[256];
				for(i=0;i<256;i++)
				{
					e.DocCharMapU[i]=(char)i;
					if(i==161)e.DocCharMapU[i]='Ą';
					else if(i==162)e.DocCharMapU[i]='˘';
					else if(i==163)e.DocCharMapU[i]='Ł';
					else if(i==164)e.DocCharMapU[i]='¤';
					else if(i==165)e.DocCharMapU[i]='Ľ';
					else if(i==166)e.DocCharMapU[i]='Ś';
					else if(i==167)e.DocCharMapU[i]='§';
					else if(i==168)e.DocCharMapU[i]='¨';
					else if(i==169)e.DocCharMapU[i]='Š';
					else if(i==170)e.DocCharMapU[i]='Ş';
					else if(i==171)e.DocCharMapU[i]='Ť';
					else if(i==172)e.DocCharMapU[i]='Ź';
					else if(i==173)e.DocCharMapU[i]='\u00AD';
					else if(i==174)e.DocCharMapU[i]='Ž';
					else if(i==175)e.DocCharMapU[i]='Ż';
					else if(i==176)e.DocCharMapU[i]='°';
					else if(i==177)e.DocCharMapU[i]='ą';
					else if(i==178)e.DocCharMapU[i]='˛';
					else if(i==179)e.DocCharMapU[i]='ł';
					else if(i==180)e.DocCharMapU[i]='´';
					else if(i==181)e.DocCharMapU[i]='ľ';
					else if(i==182)e.DocCharMapU[i]='ś';
					else if(i==183)e.DocCharMapU[i]='ˇ';
					else if(i==184)e.DocCharMapU[i]='¸';
					else if(i==185)e.DocCharMapU[i]='š';
					else if(i==186)e.DocCharMapU[i]='ş';
					else if(i==187)e.DocCharMapU[i]='ť';
					else if(i==188)e.DocCharMapU[i]='ź';
					else if(i==189)e.DocCharMapU[i]='˝';
					else if(i==190)e.DocCharMapU[i]='ž';
					else if(i==191)e.DocCharMapU[i]='ż';
					else if(i==192)e.DocCharMapU[i]='Ŕ';
					else if(i==193)e.DocCharMapU[i]='Á';
					else if(i==194)e.DocCharMapU[i]='Â';
					else if(i==195)e.DocCharMapU[i]='Ă';
					else if(i==196)e.DocCharMapU[i]='Ä';
					else if(i==197)e.DocCharMapU[i]='Ĺ';
					else if(i==198)e.DocCharMapU[i]='Ć';
					else if(i==199)e.DocCharMapU[i]='Ç';
					else if(i==200)e.DocCharMapU[i]='Č';
					else if(i==201)e.DocCharMapU[i]='É';
					else if(i==202)e.DocCharMapU[i]='Ę';
					else if(i==203)e.DocCharMapU[i]='Ë';
					else if(i==204)e.DocCharMapU[i]='Ě';
					else if(i==205)e.DocCharMapU[i]='Í';
					else if(i==206)e.DocCharMapU[i]='Î';
					else if(i==207)e.DocCharMapU[i]='Ď';
					else if(i==208)e.DocCharMapU[i]='Đ';
					else if(i==209)e.DocCharMapU[i]='Ń';
					else if(i==210)e.DocCharMapU[i]='Ň';
					else if(i==211)e.DocCharMapU[i]='Ó';
					else if(i==212)e.DocCharMapU[i]='Ô';
					else if(i==213)e.DocCharMapU[i]='Ő';
					else if(i==214)e.DocCharMapU[i]='Ö';
					else if(i==215)e.DocCharMapU[i]='×';
					else if(i==216)e.DocCharMapU[i]='Ř';
					else if(i==217)e.DocCharMapU[i]='Ů';
					else if(i==218)e.DocCharMapU[i]='Ú';
					else if(i==219)e.DocCharMapU[i]='Ű';
					else if(i==220)e.DocCharMapU[i]='Ü';
					else if(i==221)e.DocCharMapU[i]='Ý';
					else if(i==222)e.DocCharMapU[i]='Ţ';
					else if(i==223)e.DocCharMapU[i]='ß';
					else if(i==224)e.DocCharMapU[i]='ŕ';
					else if(i==225)e.DocCharMapU[i]='á';
					else if(i==226)e.DocCharMapU[i]='â';
					else if(i==227)e.DocCharMapU[i]='ă';
					else if(i==228)e.DocCharMapU[i]='ä';
					else if(i==229)e.DocCharMapU[i]='ĺ';
					else if(i==230)e.DocCharMapU[i]='ć';
					else if(i==231)e.DocCharMapU[i]='ç';
					else if(i==232)e.DocCharMapU[i]='č';
					else if(i==233)e.DocCharMapU[i]='é';
					else if(i==234)e.DocCharMapU[i]='ę';
					else if(i==235)e.DocCharMapU[i]='ë';
					else if(i==236)e.DocCharMapU[i]='ě';
					else if(i==237)e.DocCharMapU[i]='í';
					else if(i==238)e.DocCharMapU[i]='î';
					else if(i==239)e.DocCharMapU[i]='ď';
					else if(i==240)e.DocCharMapU[i]='đ';
					else if(i==241)e.DocCharMapU[i]='ń';
					else if(i==242)e.DocCharMapU[i]='ň';
					else if(i==243)e.DocCharMapU[i]='ó';
					else if(i==244)e.DocCharMapU[i]='ô';
					else if(i==245)e.DocCharMapU[i]='ő';
					else if(i==246)e.DocCharMapU[i]='ö';
					else if(i==247)e.DocCharMapU[i]='÷';
					else if(i==248)e.DocCharMapU[i]='ř';
					else if(i==249)e.DocCharMapU[i]='ů';
					else if(i==250)e.DocCharMapU[i]='ú';
					else if(i==251)e.DocCharMapU[i]='ű';
					else if(i==252)e.DocCharMapU[i]='ü';
					else if(i==253)e.DocCharMapU[i]='ý';
					else if(i==254)e.DocCharMapU[i]='ţ';
					else if(i==255)e.DocCharMapU[i]='˙';
				}
				e.UseCharMapU=true;
			}
			else if(0==strcmpi(e.DocHtmlCharSet,"iso-8859-5"))
			{
				e.DocCharMap=new char[256];
				// Bytes 0 to 159 map to themselves, and 160 to 255 map to U+0400 onwards, e.g. 192
				// becomes 0x0400 + 32 = U+0420.
				for(i=0;i<256;i++){e.DocCharMap[i]=(char)i;if(i>159)e.DocCharMap[i]=(char)(0x0400+(i-160));}
				e.UseCharMap=true;
			}
			// When the charset changed, the first 20 entries of e.HtsFont are marked not in use.
			if(check_used)for(i=0;i<20;i++)e.HtsFont[i].InUse=false;
			return true;
		}

		//============================
		// save current tag in CurWord - set defaults for this tag
		//============================
        internal bool InitTagProps(hc.ClsHtml html, int CurGroup)
		{
		hc.ClsHtmlGroup[] group=html.group;

			// Style bits are ORed into the group: th and b add 2, i and em add 4, u and ins add 1,
			// so nested tags combine. dd sets a left margin of 40 screen units converted by
			// ScrToTwipsX. Only th is compared with strcmpi; the rest go through OurCmp.
			if(strcmpi(html.CurWord,"th")==0)group[CurGroup].style|=2;			
			else if(OurCmp(html.CurWord,"i") )group[CurGroup].style|=4;			
			else if(OurCmp(html.CurWord,"b") )group[CurGroup].style|=2;			
			else if(OurCmp(html.CurWord,"b") )group[CurGroup].style|=2;			
			else if(OurCmp(html.CurWord,"u") )group[CurGroup].style|=1;			
			else if(OurCmp(html.CurWord,"ins") )group[CurGroup].style|=1;			
			else if(OurCmp(html.CurWord,"em") )group[CurGroup].style|=4;			
			else if(OurCmp(html.CurWord,"dd") )group[CurGroup].MarginLeft=ScrToTwipsX(40);
			else if(OurCmp(html.CurWord,"span") )
			{
                // A span tag resets the group's text background to white.
                group[CurGroup].TextBkColor = hc.CLR_WHITE;
			}
			if(!OurCmp(html.CurWord,"span") && !OurCmp(html.CurWord,"font"))
				hc.ResetUintFlag(ref group[CurGroup].ParaFlags,0x100F0);

			// ParaFlags bits 0x100F0 were just cleared for every tag except span and font. Every
			// tag, span and font included, then restarts from the group's original point size.
			group[CurGroup].PointSize=group[CurGroup].OrigPointSize;

			return true;
		}
        //=================================================================
        // set style info - assume we have all info thru style=" or class="
        //=================================================================
        internal bool SetStyleInfo(hc.ClsHtml html, int CurGroup)
        {
            string toke = "";
            hc.ClsHtmlGroup group = html.group[CurGroup];

            uint flag = 8192;
            // Margins are zeroed before InitTagProps runs, so the dd margin it sets survives;
            // swapping these two steps would lose that margin.
            group.MarginLeft = group.PaddingLeft = 0;

            InitTagProps(html, CurGroup);
            // StyPropUsed is cleared, and StyProp2Used keeps only bit 8192, so property marks from
            // earlier styling of this group are dropped except that one bit.
            group.StyPropUsed = 0;
            group.StyProp2Used = (int)(group.StyProp2Used & (long)flag);

			// Default colours, black on white, are set before any rule is matched in
			// SetStyleInfo2.
			group.StyColor=tc.CLR_BLACK;
            group.StyBkColor = tc.CLR_WHITE;
            // A nonzero DivRtl is carried over into the paragraph flow.
            if (group.DivRtl != 0) group.ParaFlow = group.DivRtl;

            // -1 means no rule matched. SetStyleInfo2 overwrites it with the index of each
            // matching rule, so it ends up holding the last match.
            group.StyId = -1;

            string OrigCur = html.CurWord;
            html.CurWord = "body";
            html.CurWord = OrigCur;

            // The class and id stored on the group are read back later, when this group is tested
            // as an ancestor in SetStyleInfo2.
            ExtractHtmlAttrib(html.CtrlArgs, "class", out toke);
            group.EleClass = toke;
            ExtractHtmlAttrib(html.CtrlArgs, "id", out group.EleId);

            SetStyleInfo2(html,CurGroup,toke);
            return true;
        }

        //=================================================================
        // set style info - assume all keys found
        //=================================================================
        // this is the group level we just entered regardless of tag type
        // match rules from both style table and style tags - latter have precedence
        internal bool SetStyleInfo2(hc.ClsHtml html, int CurGroup, string EleClass)
		{
        int i;
        string EleId = "";

        	// OrigCurWord is matched for this element and stored as OrigEleName, the name against
        	// which the ancestor test compares enclosing groups.
        	string OrigCur=html.OrigCurWord;
            hc.ClsHtsStyle StyleP = null;
            hc.ClsHtmlGroup group = html.group[CurGroup]; 
            bool stresult = false;
            int thiscnt=0;
            int maxcnt=0;
            int topcnt=0;

            ExtractHtmlAttrib(html.CtrlArgs, "id", out EleId);
            group.OrigEleName=OrigCur;
            group.EleName = html.CurWord;

			// Every rule in e.HtsStyle is tested in table order. maxcnt collects a match count
			// from the element, class and id tests, and each test runs only if the one before it
			// passed.
			for(i=0;i<e.TotalStyles;i++)
			{
                thiscnt=0;
                maxcnt=0;
                stresult = MatchElement(html, e.HtsStyle[i].selector, OrigCur, i, html.CtrlArgs, ref maxcnt,html.group,CurGroup);
                if (stresult) stresult = MatchClasses(e.HtsStyle[i].selector, EleClass, i, html.CtrlArgs, ref maxcnt);
                if (stresult) stresult = MatchIds(e.HtsStyle[i].selector, EleId, ref maxcnt);

                thiscnt = thiscnt + maxcnt;

                //================================
                // parent test - now starting at end of currword list - test for match group by group
                // as we go thru ellist - currword is of course ignored //  keep track of total matches
                //======= ==========================
                string[] els;
                int thiscurlvl, totcom;
                char[] seps;
                
                // Rules with ancestor selectors need each ancestor found in an enclosing group.
                // The ';'-separated parent list is reversed so the nearest ancestor comes first.
                if (stresult && e.HtsStyle[i].parent.Length > 0)
                {
                    seps = new char[1];
                    seps[0] = ';';

                    string StyleParent = ReverseSelectorParents(e.HtsStyle[i].parent);                  
                    
                    els = StyleParent.Split(seps, StringSplitOptions.RemoveEmptyEntries);
                    totcom = els.Length;

                    // The search starts at the directly enclosing group and only moves outward,
                    // toward level 0.
                    thiscurlvl=CurGroup - 1; //hmmm... no more back than this as well

                    //now check parents and consume levels as we go                   

                    //Selectors may have descendant combinators, 
                    //i.e. whitespace characters, 
                    //between simple selectors. 
                    //In this case, 
                    //the ancestor-descendant relationship is specified. 
                    //For example, the following rule applies the style only to EM elements 
                    //that are descendants of an element with the class note:

                    //DIV P B
                    //following rule applies the style only to B elements 
                    //that are descendants of a P element that is a descendant of a DIV element:

            		thiscnt=0;

                    // thiscnt was restarted, so a rule with ancestors is scored by the sum of its
                    // ancestor matches. Example: rule b with parent "div;p" reverses to "p;div".
                    // With b at group 5, p is sought from group 4 outward; if p is found at 3, div
                    // is sought from 2.
                    for (int jj = 0; jj < totcom; jj++)
                    {
                    	bool hasChild=false;

                        string anc = els[jj].Trim();

                        if(strcmpi(anc,"html")==0)continue;	//cannot control it - not detected in hierarchy
                        maxcnt=0;

                        //KEEP TRACK OF THE RUN NUMBER FOR THE NEXT TESTS - stackcnt number only. 
                        int ctmp=anc.Length;
                        // A trailing '>' marks a child combinator: the ancestor must match at the
                        // first level tried, with no intermediate groups.
                        if(ctmp>0 && anc[ctmp-1]=='>')
                        {
                        	hasChild=true;
                        	anc=anc.Substring(0,ctmp-1);
                        }
                        
						int lvl0=thiscurlvl;
                        while (thiscurlvl >= 0) {
                        	//if has (parent) no intermediate levels allowed...
                        	if(hasChild && thiscurlvl<lvl0){thiscurlvl=-1;break;}
                            
	                            // Ancestor tests pass -1 and null instead of a rule index and
	                            // CtrlArgs, and use the class and id stored on that group when it
	                            // was entered.
	                            if(!MatchElement(html, anc, html.group[thiscurlvl].OrigEleName,-1,null ,ref maxcnt,html.group,thiscurlvl))goto try2;
                	            if (!MatchClasses(anc,
                    	                              html.group[thiscurlvl].EleClass, -1, "", ref maxcnt)) goto try2;
                            	if (!MatchIds(anc,html.group[thiscurlvl].EleId,ref maxcnt)) goto try2;
                            thiscnt=thiscnt+maxcnt;
                            break;
                          try2:
                            thiscurlvl--;
                        }// level
                        // If any ancestor is not found before level 0, the whole rule is rejected
                        // and its score is ignored.
                        if (thiscurlvl < 0) {
                            stresult = false;
                            break;
                        }
                        //suppress previous parent/self reference in stack by one - move ahead the current level
                        thiscurlvl--;

                    }// parent totcomp
                }// parent

                if (stresult)
                {
                    StyleP = e.HtsStyle[i];
                    group.StyId = i;
                    // Matching rules are applied in table order. The last argument is true when
                    // this rule's score is at least the best seen so far; scores 2, 1, 3 give
                    // true, false, true.
                    ApplyStyle(html,group,StyleP,thiscnt>=topcnt);
                    if (thiscnt > topcnt) topcnt = thiscnt;
                }
                else
                {
                    continue;
                }
            }
           	return true;
		}
        /// <summary>
        /// Reverses the order of ';'-separated entries, keeps each entry's text and drops empty
        /// entries. "div;p&gt;;" gives "p&gt;;div", and "a;;b" gives "b;a". A trailing ';' may
        /// remain, which Split with RemoveEmptyEntries discards.
        /// </summary>
        private string ReverseSelectorParents(string src)
        // reverses string for stack ready matching
        {
            int i, j, l, n;
            bool isc ;
            char ch;
            string res = "";

        	isc=true;
            l = src.Length;
            n = 0;

            for (i = l - 1; i >= 0; i--)
            {
                ch = src[i];
                // isc is true at the end of the string and right after a separator, so a run of
                // ';' is skipped instead of producing empty entries.
                if(ch==';' && isc)continue;
                isc=false;
                if (ch != ';')
                {
                    n++;                    
                }
                else
                {
                    // At a separator, the n characters just after it form one entry, which is
                    // appended with its own ';'.
                    res = res + src.Substring(i + 1, n) + ";";                    
                    n = 0;
                    isc=true;
                }
            }
            // The loop leaves i at -1, so the first entry is taken from index 0.
            if (n > 0)res = res + src.Substring(i + 1, n);
            
            return res;
        }
	}
}
