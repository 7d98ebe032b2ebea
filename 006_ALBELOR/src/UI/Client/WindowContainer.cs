/*
 * Hosts a foreign window as a child of a WinForms control and keeps that window aligned with the
 * control's screen area. Setting ManagedHandle reparents the window into the control, shows it
 * without activating it and positions it. Size changes, becoming visible and calls from WindowBox
 * re-run the positioning. Positioning measures how far the window's direct child windows are inset
 * from its outer edges (the rail), then sizes and offsets the window so that those children fill
 * the control's client area. The measured rail is kept between calls. Dispose and clearing the
 * handle hide the window and hand it back to the desktop.
 */
using ALBELOR.Drawing;
using ALBELOR.Sys;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;

namespace ALBELOR.UI.Client {
    /// 子ウィンドウ（ポップアップウィンドウではない）を別のフォームで
    /// 包む。包んだフォームはサイズ変更などに応じて子ウィンドウを移動したりする。
    /// 
    public class WindowContainer : Control {

        /// <summary>
        /// The control's client area in screen coordinates, refreshed on every positioning call;
        /// the managed window is aimed at this rectangle.
        /// </summary>
        public Rectangle ScreenRect;

        /// 制御対象ウィンドウのハンドル。
        private IntPtr _ManagedHandle = default(IntPtr);

		/// 制御対象ウィンドウの変更。
		public IntPtr ManagedHandle {

			// Setter only. An equal value does nothing. A previous non-zero window is hidden and
			// reparented to the desktop before the new one is taken over.
			set {
				if (_ManagedHandle == value)
					return;

                if (_ManagedHandle != IntPtr.Zero) {
                    WinApi.HideWindow(_ManagedHandle);
                    WinApi.SetParent(_ManagedHandle, WinApi.GetDesktopWindow());
                }

                _ManagedHandle = value;

                // Clearing the handle hides the previous window and returns it to the desktop, as
                // Dispose does.
                if (value == default(IntPtr))
                    return;

                // Reading this.Handle creates the control's native window if needed, so the
                // foreign window can become its child.
                WinApi.SetParent(_ManagedHandle, this.Handle);

                // ウィンドウの表示を開始する。
                WinApi.ShowWindow(_ManagedHandle, WinApi.CmdShow.SW_SHOWNA);

                // Showing the window comes before positioning, because the rail is measured from
                // the window's current child windows.
                MoveManagedChildToRightPosition("set managed handle and move:");
            }
        }

        // ウィンドウのはめ込み調整オプションを表すフラグの列挙型
        [Flags]
        private enum FitMode {
            /// <summary>
            /// Flag values; Center combines both, and neither flag pins the result to the top-left
            /// corner.
            /// </summary>
            HorizontalCenter = 0x01,
            VerticalCenter = 0x02,
            Center = HorizontalCenter | VerticalCenter
        }

        // ソースサイズをデスティネーションのサイズに収まるようにリサイズして
        // 配置調整する。元のアスペクト比は保たれる。
        // 配置調整はHorizontalCenter、VerticalCenter、Centerから選ぶ。
        private Rectangle GetFitRectangle(Size sourcesize, Size destsize, FitMode fitmode) {
            // The side that limits the fit is found by cross-multiplying, and the other side is
            // scaled down. For example, source 400x300 in 200x200: 120000 is not less than 60000,
            // so dh = 300*200/400 = 150. Center then gives (0,25,200,150). If both source sides
            // are zero, the integer division throws.
            int sw = sourcesize.Width;
            int sh = sourcesize.Height;
            int dw = destsize.Width; 
            int dh = destsize.Height;

            // アスペクト比を保つ。アスペクト比がデスティネーションの領域を超えないようにする
            if ((sw * dh) < (sh * dw)) {
                dw = sw * dh / sh;
            } else {
                dh = sh * dw / sw;
            }

            int dx = ((fitmode & FitMode.HorizontalCenter) != 0) ? (destsize.Width - dw) / 2 : 0;
            int dy = ((fitmode & FitMode.VerticalCenter) != 0) ? (destsize.Height - dh) / 2 : 0;
            return new Rectangle(dx, dy, dw, dh);
        }

        private object LockObject = new object();

        public WindowContainer(IntPtr managedhandle, IClientControlContainer parent) {
            SetStyle(ControlStyles.UserPaint | 
                     ControlStyles.Opaque | 
                     ControlStyles.AllPaintingInWmPaint, 
                     true);

            // The host control takes no tab focus for itself.
            this.TabStop = false;

          
            // The parent must be a Form; any other IClientControlContainer throws
            // InvalidCastException on this cast.
            Form parentform = (Form)parent;
            parentform.Controls.Add(this);
            int childindex = parentform.Controls.IndexOf(this);
            // Moved to the front of the parent's z-order so that the hosted window is not covered
            // by sibling controls.
            this.BringToFront();
            int newindex = parentform.Controls.IndexOf(this);

            // Assigned last, after the control has been added to the form, so that reparenting and
            // positioning happen inside the form.
            ManagedHandle = managedhandle;
        }



        /// <summary>
        /// Insets of the managed window's visible content from its outer edges, kept between calls
        /// as a fallback for sides that cannot be measured.
        /// </summary>
        private ALBELOR.Drawing.Rail ChildRail;

        // 子ウィンドウを基準に、自分のコントロールの表示位置を示すレールを更新する
        private bool CalcChildRail(IntPtr managedhandle) {


            // 子ウィンドウの位置を取得する。
            Rectangle childrect = WinApi.GetWindowRect(managedhandle);

            // Each side starts at int.MaxValue, so the first qualifying child always lowers it.
            // For each side, the smallest non-negative distance between the window edge and a
            // child edge is kept.
            Rail newRail = new Rail(int.MaxValue);  // calculate new rail
            List<IntPtr> childwindows = WindowContainer.GetChildWindows(managedhandle);

            StringBuilder ss = new StringBuilder();
            ss.Append("calc windowcontainer rail for " + managedhandle.GetInfo() + " with rect " + childrect.ToString());

            // calculate the objects for each, and also merge multiple controls
            foreach (IntPtr childwindow in childwindows) {
                Rectangle rect = WinApi.GetWindowRect(childwindow);

                // Only children with non-zero size that overlap the window count; the others are
                // logged with a minus sign.
                bool interesting = (rect.Height != 0 && rect.Width != 0 && rect.IntersectsWith(childrect));
                ss.AppendLine("\t" + (interesting ? "+" : "-") + childwindow.GetInfo() + " " + rect.ToString());
                if (interesting) {

                    // 子ウィンドウからコンテナのサイズを割り出す。
                    // 子コントロールが複数ある場合はその外周を合成したサイズにする。
                    int top = rect.Top - childrect.Top;
                    // For example, a window at (0,0,500,400) with a child at (4,30,492,366) gives
                    // top 30, left 4, right 500-496 = 4 and bottom 400-396 = 4.
                    if (0 <= top && top < newRail.Top) newRail.Top = top;

                    int left = rect.Left - childrect.Left;
                    if (0 <= left && left < newRail.Left) newRail.Left = left;

                    int right = childrect.Right - rect.Right;
                    if (0 <= right && right < newRail.Right) newRail.Right = right;

                    int bottom = childrect.Bottom - rect.Bottom;
                    if (0 <= bottom && bottom < newRail.Bottom) newRail.Bottom = bottom;
                }
            }

            // A side that no child measured keeps the previous rail value.
            if (newRail.Top == int.MaxValue) newRail.Top = ChildRail.Top;
            if (newRail.Left == int.MaxValue) newRail.Left = ChildRail.Left;
            if (newRail.Right == int.MaxValue) newRail.Right = ChildRail.Right;
            if (newRail.Bottom == int.MaxValue) newRail.Bottom = ChildRail.Bottom;

            // Returns whether the rail changed; the log is written only when it did.
            if (newRail == ChildRail)
                return false;   // rail remains the same

            ChildRail = newRail;
            ss.AppendLine("     resulting childrail " + ChildRail.ToString());
            System.Diagnostics.Debug.WriteLine(ss.ToString());      // only logged when the rail changed

            return true;    // recalculated rail
        }

        // 子ウィンドウのリストを取得する。allChildrenRecursiveがfalseなら直属の子のみ。
        public static List<IntPtr> GetChildWindows(IntPtr parent, bool allChildrenRecursive = false) {
            List<IntPtr> handles = new List<IntPtr>();
            // EnumChildWindowsは子の子供も列挙するので、
            // 直属の子のみの場合はgetparentでparentと一致するフィルタを入れる
            WinApi.EnumChildWindows(parent, delegate (IntPtr hwnd, int lparam) {
                handles.Add(hwnd);
                return true;
            }, 0);

            // EnumChildWindows reports all descendants, so direct children are selected by
            // comparing GetParent with the given parent.
            if (!allChildrenRecursive)
                handles = handles.FindAll(hwnd => WinApi.GetParent(hwnd) == parent);
            return handles;
        }

        // サイズ変更イベントに伴い、管理下のウィンドウを適切な位置に移動させる。
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            MoveManagedChildToRightPosition("sizechanged");
        }

        // 自分のコントロールのスクリーン上の位置に合わせて、
        // 管理下のウィンドウを再配置する
        internal void MoveManagedChildToRightPosition(string info) {

            Rectangle oldscreenrect = ScreenRect;
            // Recomputed on every call, so a moved or resized control updates the target even when
            // the handle is unchanged.
            ScreenRect = this.RectangleToScreen(this.ClientRectangle);
		
            if (oldscreenrect != ScreenRect) {

                System.Diagnostics.Debug.WriteLine("move client " + info + " " + oldscreenrect.ToString() + "->" + ScreenRect.ToString());
            }

		
            if (_ManagedHandle == IntPtr.Zero)
                return;

            // この場合は子供の位置をチェックする
            Rectangle wantedchild = ScreenRect;

            // 最大4回、レールを算出して制御対象ウィンドウを移動する。
            // 2回目以降でレールが変わらなければ終了する。
            for (int formatcount = 0; formatcount++ < 4; ) { 

                // 変更前のレール
                Rail oldrail = ChildRail;

                // 新しいレール
                CalcChildRail(_ManagedHandle);

                // コントロールサイズ
                Size controlsize = this.ClientSize;

                // The window is shifted up and left by the rail insets and enlarged using the
                // rail, so its content area covers the client area. For example, a rail with left
                // 4 and top 30 puts the window at (-4,-30) in control coordinates.
                int left  =    - ChildRail.Left;
                int top   =    - ChildRail.Top;
                int width  =     controlsize.Width + ChildRail.Width;
                int height =     controlsize.Height + ChildRail.Height;
                // Screen coordinates of the wanted position, used only to compare against
                // GetWindowRect. MoveWindow below is given control-relative coordinates because
                // the window is a child of this control.
                Rectangle newchild = new Rectangle(
                                        wantedchild.Left + left, 
                                        wantedchild.Top + top, 
                                        width, height);

                // 当該子ウィンドウの現在のウィンドウ位置
                Rectangle oldchildrect = WinApi.GetWindowRect(_ManagedHandle);

                // 既に正しい位置にあるか
                if (oldchildrect == newchild) {
                    System.Diagnostics.Debug.WriteLine("windowcontainer ok: " + _ManagedHandle.GetInfo() + " at  " + oldchildrect.ToString());
                } else {
                    System.Diagnostics.Debug.WriteLine("windowcontainer move " + _ManagedHandle.GetInfo() + " to " +
                                                        left.ToString() + ";" + top.ToString() + ";" +
                                                        width.ToString() + ";" + height.ToString() + " on clientsize " + controlsize.ToString() +
                                                    " (" + info + ") oldrect:" + oldchildrect.ToString() + 
                                                    " parentrect:" + wantedchild.ToString() +
                                                    " wantedchild:" + newchild.ToString() +
                                                    " childrail " + ChildRail.ToString()
                                                    );

			        // 制御対象ウィンドウの位置を変更する。
                    WinApi.MoveWindow(_ManagedHandle, left, top, width, height, true);

                    // 移動結果を読みなおしてチェック
                    oldchildrect = WinApi.GetWindowRect(_ManagedHandle);
                    System.Diagnostics.Debug.WriteLine("  resulting screen rect for " + _ManagedHandle.GetInfo() + ":" + oldchildrect.ToString());
                    // If the window lands off target, the leftover screen offset is added once to
                    // the move and the result is logged; no further correction is made in this
                    // pass.
                    if (oldchildrect != newchild) {
                        int addleft = newchild.Left - oldchildrect.Left;
                        int addtop = newchild.Top - oldchildrect.Top;
                        System.Diagnostics.Debug.WriteLine("  failed to move child to correct position - retrying with offset " + addleft.ToString() + ";" + addtop.ToString());
                        WinApi.MoveWindow(_ManagedHandle, left + addleft, top + addtop, width, height, true);
                        oldchildrect = WinApi.GetWindowRect(_ManagedHandle);
                        System.Diagnostics.Debug.WriteLine("  new screen rect for " + _ManagedHandle.GetInfo() + ": " + oldchildrect.ToString() + " wanted:" + newchild.ToString());
                    }
                }

                // 2回目以降でレールが変わらなければループを抜ける。
                if (formatcount > 1 && oldrail == ChildRail)
                    break;

                // The loop runs at most four passes. The first pass always continues, because
                // resizing can change the child layout and therefore the rail. From the second
                // pass on, an unchanged rail ends the loop.
                System.Diagnostics.Debug.WriteLine("move managed child formatcount:" + formatcount.ToString() + " " + oldrail.ToString() + " -> newrail:" + ChildRail.ToString());
            }
        }
       
        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            // Positioning happens only on becoming visible; hiding leaves the managed window where
            // it is.
            if (this.Visible)
                MoveManagedChildToRightPosition("visible");
        }

        // 管理下のウィンドウを非表示にしてデスクトップに戻してから
        // 自分を破棄する。
        protected override void Dispose(bool disposing) {
            // The foreign window is hidden and returned to the desktop before the control's native
            // window is destroyed, and the handle is cleared so that no later call touches it.
            if (_ManagedHandle != System.IntPtr.Zero) {
                System.Diagnostics.Debug.WriteLine("reparenting " + _ManagedHandle.GetInfo() + " to desktop window");
                WinApi.HideWindow(_ManagedHandle);
                WinApi.SetParent(_ManagedHandle, WinApi.GetDesktopWindow());
                _ManagedHandle = IntPtr.Zero;
            }

            base.Dispose(disposing);
        }
    }

}
