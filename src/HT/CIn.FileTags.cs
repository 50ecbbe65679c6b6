/*
 * Keeps a growable list of file tags on the HTML parse state, and lets the parser substitute a
 * fake tag for the current word and later restore it. SetFakeTag copies the current word, group
 * flags and display into the single shared e.SaveHtml slot before overwriting them, so each
 * SetFakeTag must be followed by ResetFakeTag before another SetFakeTag, or the first saved state
 * is lost.
 */
using System;

namespace CalvoTia.HT
{
    internal partial class CIn : COp
    {
        internal bool PushFileTag(hc.ClsHtml html, String OrigTag, int display)
        {
            // 保存されたｵﾌﾞｼﾞｪｸﾄﾀｸﾞの配列が無かったら、新規に作る
            if (html.FileTag == null)
            {
                // 最初に保存されるｵﾌﾞｼﾞｪｸﾄﾀｸﾞのために、配列の大きさ初期化
                html.MaxFileTags = 5;   // ｵﾌﾞｼﾞｪｸﾄﾀｸﾞ最大個数の初期値
                // Slots are indexed up to MaxFileTags, so the array gets one extra element; with
                // the first push it holds six.
                html.FileTag = new hc.ClsFileTag[html.MaxFileTags + 1];
            }
            // 保存された情報がいっぱいだったら、再割当て
            else if (html.LastFileTag + 1 > html.MaxFileTags)
            {
                int LastFileTag = html.MaxFileTags;   // 現在の最大値
                // Example: with LastFileTag 5 and MaxFileTags 5, the next push sets MaxFileTags to
                // 12 and the array to 13 slots.
                html.MaxFileTags = (html.LastFileTag + 1) * 2; // 使用中の最後の倍の大きさを確保しておく
                html.FileTag = ReAlloc(html.FileTag, html.MaxFileTags + 1);
            }

            // The index is advanced before storing, so LastFileTag always points at the newest
            // tag.
            html.LastFileTag++;

            // たまに、負の値になっていたことがあるなぞの配列なので、ﾌﾟﾚﾌｪｯﾁ
            if (html.LastFileTag < 0)
            {
                html.LastFileTag = 0;
            }

            html.FileTag[html.LastFileTag] = new hc.ClsFileTag();
            html.FileTag[html.LastFileTag].OrigTag = OrigTag;
            html.FileTag[html.LastFileTag].display = display;

            return true;
        }

        internal bool SetFakeTag(hc.ClsHtml html, String FakeTag, bool FakeTagBegin)
        {
            e.SaveHtml.CurWord = html.CurWord;
            e.SaveHtml.OrigCurWord = html.OrigCurWord;
            e.SaveHtml.display = html.group[html.GroupLevel].display;
            e.SaveHtml.GroupLevel = html.GroupLevel;
            e.SaveHtml.CtrlArgs = html.CtrlArgs;
            e.SaveHtml.GroupBegin = html.GroupBegin;
            e.SaveHtml.GroupEnd = html.GroupEnd;
            e.SaveHtml.IsControlWord = html.IsControlWord;

            html.CurWord = FakeTag;
            html.OrigCurWord = FakeTag;
            // The group entry at the current level is also changed, so code reading the group sees
            // the fake tag as its control word.
            html.group[html.GroupLevel].ControlWord = FakeTag;
            html.group[html.GroupLevel].OrigControlWord = FakeTag;
            html.IsControlWord = true;
            html.CtrlArgs = "";
            html.GroupBegin = FakeTagBegin;
            // Begin and end are exclusive, so the fake tag reads as either an opening or a closing
            // tag, never both.
            html.GroupEnd = !FakeTagBegin;
            html.IsFakeTag = true;

            return true;
        }

        internal bool ResetFakeTag(hc.ClsHtml html)
        {
            html.CurWord = e.SaveHtml.CurWord;
            // GroupLevel is restored first so that the following group writes reach the level that
            // was saved.
            html.GroupLevel = e.SaveHtml.GroupLevel;
            html.OrigCurWord = e.SaveHtml.OrigCurWord;
            // The group's control word is restored from the saved current word, because SetFakeTag
            // saved no separate group control word.
            html.group[html.GroupLevel].ControlWord = e.SaveHtml.CurWord;
            html.group[html.GroupLevel].OrigControlWord = e.SaveHtml.OrigCurWord;
            html.group[html.GroupLevel].display = e.SaveHtml.display;
            html.CtrlArgs = e.SaveHtml.CtrlArgs;
            html.GroupBegin = e.SaveHtml.GroupBegin;
            html.GroupEnd = e.SaveHtml.GroupEnd;
            html.IsControlWord = e.SaveHtml.IsControlWord;
            html.IsFakeTag = false;

            return true;
        }
    }
}
