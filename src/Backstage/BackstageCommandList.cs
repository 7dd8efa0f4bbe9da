/*
 * Shows a list of command bar controls as a custom-painted backstage command list, plus a simple
 * painted section header control. BackstageCommandList turns its controls into a list of items
 * with computed vertical positions and heights, and caches that layout. Resizing, property changes
 * and any executed command mark the layout stale, and the next paint rebuilds it before drawing.
 * Mouse and keyboard input share three item references: tracked (hover or keyboard focus),
 * pressed, and selected. Depending on the list style, a release or keyboard confirm either selects
 * an item or raises its command asynchronously. Accessible wrappers expose the laid-out items.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;



namespace RobotStudio.Backstage
{
  using DRAVEVIO.Robotics.RobotStudio.Environment;
  using RobotStudio.API.Internal;
  using ValleTia.EnvironmentAPI;
  using ValleTia.StudioAppFramework;

  //////////////////////////////////////////////////////////////////////////

  class BackstageCommandListItem
  {
    public CommandBarControl   Control;
    /// <summary>
    /// Top edge of the item in unscrolled layout coordinates; painting and hit testing add or
    /// remove the scroll offset.
    /// </summary>
    public int                 Pos;
    public int                 Height;
    public string              Caption;
    public string              Text;
    /// <summary>
    /// Height of the caption and help-text block, used to centre that block vertically inside the
    /// item's Height.
    /// </summary>
    public int                 TextHeight;
    public Image               Image;
    public Size                ImageSize;
    public object              Tag;
    /// <summary>
    /// Horizontal shift that centres an image narrower than the widest image in the list, so all
    /// images line up on a common centre.
    /// </summary>
    public int                 ImageOffset;
    public bool                Enabled = true;
  }
  //////////////////////////////////////////////////////////////////////////

  class BackstageCommandList : ScrollableControl
  {
    IEnumerable<CommandBarControl>  _controls;
    List<BackstageCommandListItem>  _items = new List<BackstageCommandListItem>();
    /// <summary>
    /// Starts true so the first paint lays out the items; OnPaint clears it only after Rebuild has
    /// run.
    /// </summary>
    bool                            _needRebuild = true;
    /// <summary>
    /// Item under the mouse or moved to by the arrow keys; headers are never tracked.
    /// </summary>
    BackstageCommandListItem        _trackedItem;
    BackstageCommandListItem        _pressedItem;
    BackstageCommandListItem        _selectedItem;
    StringFormat                    _sf;
    StringFormat                    _sfText;
    Font                            _headerFont;
    Font                            _itemFont;
    int                             _padding = 10;
    /// <summary>
    /// X position where captions and help text start, kept to the right of the widest image column.
    /// </summary>
    int                             _textPos;
    bool                            _singleLineText;
    BackstageCommandListStyle       _style;
    ExecutedCommandEventHandler     _executedCommand;

    //----------------------------------------------------------------------
    public BackstageCommandList(IEnumerable<CommandBarControl> ctls, bool autoScroll = false)
    {
      _controls = ctls;

      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.Selectable, true);
      SetStyle(ControlStyles.UserMouse, true);
      Enabled = true;
      TabStop = true;
      AutoScroll = autoScroll;
      HScroll = false;

      _sf = new StringFormat(StringFormatFlags.NoWrap);
      _sf.LineAlignment = StringAlignment.Center;
      _sf.Alignment = StringAlignment.Near;
      _sf.Trimming = StringTrimming.EllipsisPath;

      _sfText = new StringFormat();
      _sfText.LineAlignment = StringAlignment.Near;
      _sfText.Alignment = StringAlignment.Near;
      _sfText.Trimming = StringTrimming.None;

      _headerFont = new Font(Font.FontFamily, 11, FontStyle.Bold);
      _itemFont = new Font(Font.FontFamily, 9, FontStyle.Regular);

      // The handler is kept in a field so Dispose can remove the same delegate instance; any
      // executed command may change a button's enabled state, so the list re-lays out.
      _executedCommand = (s,e) => { NeedRebuild(); };
      UIEnvironment.ExecutedCommand += _executedCommand;
    }

    //----------------------------------------------------------------------

    protected override void Dispose(bool disposing)
    {
      // The handler captures this control, so it must be removed here or the environment's event
      // would keep calling into a disposed control.
      UIEnvironment.ExecutedCommand -= _executedCommand;
      base.Dispose(disposing);
    }

    //----------------------------------------------------------------------

    public bool SingleLineText
    {
      get { return _singleLineText; }
      set
      {
        _singleLineText = value;
        _needRebuild = true;
        // Single-line mode turns off wrapping and trims with an ellipsis, and Rebuild then
        // reserves exactly one text line for help text instead of measuring it.
        _sfText.FormatFlags = value ? StringFormatFlags.NoWrap : 0;
        _sfText.Trimming = value ? StringTrimming.EllipsisPath : StringTrimming.None;
        Invalidate();
      }
    }

    //----------------------------------------------------------------------

    public int ItemPadding
    {
      get { return _padding; }
      // Padding is added to every non-header item height, so a change needs a new layout and not
      // just a repaint.
      set { _padding = value; _needRebuild = true; Invalidate(); }
    }

    //----------------------------------------------------------------------

    public IEnumerable<CommandBarControl> CommandBarControls
    {
      get { return _controls; }
      set { _controls = value; NeedRebuild(); }
    }

    //----------------------------------------------------------------------

    public BackstageCommandListStyle CommandListStyle
    {
      get { return _style; }
      // Only a repaint is needed because the style changes how items are drawn; Rebuild reads it
      // for header width and the ArrowSelected default selection, which the next rebuild picks up.
      set { _style = value; Invalidate(); }
    }

    //----------------------------------------------------------------------

    public object TrackedItemTag
    {get { return _trackedItem == null ? null : _trackedItem.Tag; }}

    //----------------------------------------------------------------------

    public object SelectedItemTag
    {get { return _selectedItem == null ? null : _selectedItem.Tag; }}

    //----------------------------------------------------------------------

    public bool IgnoreMnemonics { get; set; }

    //----------------------------------------------------------------------

    public event EventHandler TrackedItemChanged;

    //----------------------------------------------------------------------

    public event EventHandler SelectedItemChanged;

    //----------------------------------------------------------------------

    public void NeedRebuild()
    {
      // Public entry point for callers whose controls changed state: it defers the work to the
      // next paint rather than laying out now.
      _needRebuild = true;
      Invalidate();
    }

    //----------------------------------------------------------------------

    public int GetPreferredHeight()
    {
      int h = 0;

      using (Graphics g = CreateGraphics())
      {
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        // Lays out with no height limit, so no control is cut off, and reads the bottom edge of
        // the last item as the full content height.
        Rebuild(g, int.MaxValue);
        var item = _items.LastOrDefault();
        if (item != null) h = item.Pos + item.Height;
        // Restores the layout for the real height, because the unlimited pass replaced the item
        // list the control paints from.
        Rebuild(g);
      }

      return h;
    }

    //----------------------------------------------------------------------

    void Rebuild(Graphics g)
    {
      // Without auto scroll, layout stops at the control's height; with it, every item is laid out
      // and the scroll range covers them all.
      Rebuild(g, AutoScroll ? int.MaxValue : Height);
    }

    //----------------------------------------------------------------------

    void Rebuild(Graphics g, int maxHeight)
    {
      int textHeight = _itemFont.Height;

      // The query is deferred, so Any and Max each enumerate _controls again; hidden controls and
      // non-button types are counted too, as long as they have a large image.
      var imageWidths = from c in _controls where c.LargeImage != null
                        select DpiSupport.Adjust(c.LargeImage.Size, 1.4f).Width;
      int maxWidth = imageWidths.Any() ? imageWidths.Max() : 0;
      // With no images at all, text starts at the left edge; otherwise it starts 12 pixels right
      // of the widest scaled image, for example 57 for a widest image of 45.
      _textPos = imageWidths.Any() ? maxWidth + 12 : 0;
      // The selection is remembered by tag, because the item objects are replaced below and the
      // old reference cannot survive the rebuild.
      object selItemTag = _selectedItem != null ? _selectedItem.Tag : null;
      // Every button and popup is at least this tall in its image column, even without an image;
      // on high-DPI screens the minimum is scaled too.
      int imgSizeMin = 32;
      if (DpiSupport.Factor > 1.4)
      {
        imgSizeMin = DpiSupport.Adjust(imgSizeMin, 0);
      }

      _items.Clear();
      int w = Width;
      // The scroll bar covers part of the client width, so measurement uses only the visible
      // width.
      if (VerticalScroll.Visible) w -= SystemInformation.VerticalScrollBarWidth;

      int pos = 0;
      foreach (CommandBarControl ctl in _controls)
      {
        if (!ctl.Visible) continue;

        if (ctl is CommandBarHeader)
        {
          // Headers after the first get a 20-pixel gap above them; a header at the top of the list
          // gets none.
          if (pos != 0) pos += 20;

          var item = new BackstageCommandListItem();
          item.Control   = ctl;
          item.Caption   = ctl.Caption;
          item.Pos       = pos;

          int width = w;
          // Arrow styles draw the arrow in the right margin and reserve no extra space there,
          // while other styles give up 10 pixels on the right.
          if (_style != BackstageCommandListStyle.ArrowTracked &&
              _style != BackstageCommandListStyle.ArrowSelected)
            width -= 10;

          item.Height = (int)g.MeasureString(item.Caption, _headerFont,
                                             width).Height + 10;

          pos += item.Height;

          // The check comes after pos has moved, so an item that would cross maxHeight is dropped
          // along with every control after it.
          if (pos > maxHeight) break;

          _items.Add(item);
        }
        else if (ctl is CommandBarButton)
        {
          CommandBarButton btn = (CommandBarButton)ctl;
          bool enabled, visible;
          // Asks the command's update handlers for the current enabled state; only the enabled
          // flag is kept on the item.
          EventDispatcher.RaiseUpdateUI(btn, out enabled, out visible);

          var item = new BackstageCommandListItem();
          item.Control   = ctl;
          item.Caption   = ctl.Caption;
          if (!IgnoreMnemonics) {
            // Unless mnemonics are ignored, access-key ampersands and trailing ellipses are
            // removed, so "&Save As..." shows as "Save As".
            item.Caption = item.Caption.Replace("&", "").Replace("...", "");
          }
          item.Text      = ctl.HelpText;
          item.Image     = ctl.LargeImage;
          if (item.Image != null)
          {
            item.ImageSize = DpiSupport.Adjust(item.Image.Size, 1.4f);
          }
          if (item.Image != null && item.ImageSize.Width < maxWidth)
          {
            item.ImageOffset = (maxWidth - item.ImageSize.Width) / 2;
          }
          item.Pos       = pos;
          // The tag falls back to the control id, so every button has a non-null tag for the
          // tracked and selected tag properties and for restoring the selection.
          item.Tag       = ctl.Tag != null ? ctl.Tag : ctl.Id;
          item.Enabled   = enabled;

          int imgHeight = item.Image != null ? item.ImageSize.Height : 0;
          if (imgHeight < imgSizeMin)
            imgHeight = imgSizeMin;

          int minHeight = textHeight + 2;
          if (item.Text != null)
          {
            if (_singleLineText)
            {
              minHeight += textHeight;
            }
            else
            {
              int width = w - _textPos - 8;
              // Multi-line help text is measured at the width it will be painted with in OnPaint,
              // so the item grows to fit the wrapped lines.
              minHeight += (int)g.MeasureString(item.Text, _itemFont, width).Height;
            }
          }
          item.TextHeight = minHeight + 2;
          item.Height = Math.Max(minHeight, imgHeight) + _padding;

          // Buttons and popups are followed by a 4-pixel gap that is not part of their Height;
          // ItemFromPos widens each item by 2 pixels on each side, which covers this gap.
          pos += item.Height + 4;

          if (pos > maxHeight) break;

          _items.Add(item);
        }
        else if (ctl is CommandBarButtonGroup)
        {
          // Button groups get no item, so they take up no space and cannot be hit, drawn or
          // exposed to accessibility.
          continue;
        }
        else if (ctl is CommandBarPopup)
        {
          var item = new BackstageCommandListItem();
          item.Control = ctl;
          // Popup captions are always stripped of ampersands and ellipses, whatever
          // IgnoreMnemonics says; popups are never disabled because their Enabled flag keeps its
          // default.
          item.Caption = ctl.Caption.Replace("&", "").Replace("...", "");
          item.Text      = ctl.HelpText;
          item.Image     = ctl.LargeImage;
          if (item.Image != null)
          {
            item.ImageSize = DpiSupport.Adjust(item.Image.Size, 1.4f);
          }
          item.Pos       = pos;
          item.Tag       = ctl.Tag != null ? ctl.Tag : ctl.Id;

          int imgHeight = item.Image != null ? item.ImageSize.Height : 0;
          if (imgHeight < imgSizeMin)
            imgHeight = imgSizeMin;

          int minHeight = textHeight + 2;
          if (item.Text != null)
          {
            if (_singleLineText)
            {
              minHeight += textHeight;
            }
            else
            {
              int width = w - _textPos - 8;
              minHeight += (int)g.MeasureString(item.Text, _itemFont, width).Height;
            }
          }
          item.TextHeight = minHeight + 2;
          item.Height = Math.Max(minHeight, imgHeight) + _padding;
          pos += item.Height + 4;
          
          if (pos > maxHeight) break;

          _items.Add(item);
        }
      }

      // In ArrowSelected style something must stay selected: first the item with the same tag
      // object as before, otherwise the first button in the list.
      if (_style == BackstageCommandListStyle.ArrowSelected)
      {
        if (selItemTag != null) {
          SetSelectedItem(_items.FirstOrDefault(it => it.Tag == selItemTag));
        }
        if (_selectedItem == null) {
          SetSelectedItem(_items.FirstOrDefault(it => it.Control is CommandBarButton));
        }
      }

      if (AutoScroll)
      {
        var last = _items.LastOrDefault();
        // The scroll range is the bottom edge of the last item; the final 4-pixel gap is not
        // included.
        if (last != null) AutoScrollMinSize = new Size(0, last.Pos + last.Height);
      }
    }

    //----------------------------------------------------------------------

    protected override void OnScroll(ScrollEventArgs se)
    {
      base.OnScroll(se);
      // The whole control is redrawn on scroll because every item position depends on the scroll
      // offset.
      Invalidate();
    }

    //----------------------------------------------------------------------

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      Graphics g = e.Graphics;
      g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

      if (_needRebuild)
      {
        // Layout uses the paint Graphics so measurements match the text that is drawn next.
        Rebuild(g);
        _needRebuild = false;
      }

      // AutoScrollPosition.Y is zero or negative, so adding it moves items up as the view scrolls
      // down.
      int yOffs = AutoScroll ? AutoScrollPosition.Y : 0;
      BackstageCommandListItem arrowItem = null;
      if (_style == BackstageCommandListStyle.ArrowTracked)
        arrowItem = _trackedItem;
      else if (_style == BackstageCommandListStyle.ArrowSelected)
        arrowItem = _selectedItem;

      using Brush headerBrush     = new SolidBrush(Color.FromArgb(90,  90,  90));
      using Brush itemBrush       = new SolidBrush(Color.FromArgb(30,  30,  30));
      using Brush itemHelpBrush   = new SolidBrush(Color.FromArgb(110,110,110));
      using Brush itemDisabledBrush=new SolidBrush(Color.FromArgb(140,140,140));

      int w = Width;
      if (VerticalScroll.Visible)
        w -= SystemInformation.VerticalScrollBarWidth;

      foreach (BackstageCommandListItem item in _items)
      {
        Rectangle itemRect = new Rectangle(0, item.Pos+yOffs, w, item.Height);
        // With no arrow to draw, every row stops 10 pixels short of the right edge, which leaves
        // room for the border drawn at the right.
        if (arrowItem == null) itemRect.Width -= 10;

        if (item.Control is CommandBarHeader)
        {
          g.DrawString(item.Caption, _headerFont, headerBrush,
                       itemRect);

          using Pen pen = new Pen(Color.FromArgb(192, 192, 192));
          pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
          pen.DashPattern = new float[] { 2, 2 };
          pen.DashCap = System.Drawing.Drawing2D.DashCap.Round;
          pen.Width = 1;
          // The dotted rule sits 8 pixels above the header's bottom edge, inside the 10 pixels
          // that Rebuild added under the measured caption.
          g.DrawLine(pen, 0, item.Pos + item.Height - 8 + yOffs, w - 10, item.Pos + item.Height - 8 + yOffs);
        }
        else
        {
          if (item.Control is CommandBarPopup)
          {
            // Popups always get a button-style background, even when not hovered; other items get
            // a highlight only when they are enabled and tracked, pressed or selected.
            BackstageButton.DrawBackground(g, itemRect, item == _trackedItem,
                                           item == _pressedItem);
          }
          else if (item.Enabled)
          {
            if (item == _trackedItem || item == _pressedItem ||
                item == _selectedItem)
              Draw.DrawControlHighlight(g, itemRect, item == _trackedItem,
                                            item == _selectedItem,
                                            item == _pressedItem, false);
          }

          if (item.Image != null)
          {
              // The image is centred vertically in the item and moved right by ImageOffset to
              // share a centre line with wider images.
              Rectangle imgRect = new Rectangle(
                2 + item.ImageOffset,
                item.Pos + (item.Height - item.ImageSize.Height) / 2 + yOffs,
                item.ImageSize.Width,
                item.ImageSize.Height);
            if (item.Enabled)
              g.DrawImage(item.Image, imgRect);
            else
              BackstageButton.DrawImageDisabled(g, item.Image, imgRect);
          }

          Rectangle textRect = itemRect;
          textRect.X = _textPos;
          // Popup arrow indicator
          textRect.Width = w - _textPos - 8;
          if (item.Control is CommandBarPopup)
            textRect.Width -= 2 * 8;

          if (item.Text == null)
          {
            g.DrawString(item.Caption, _itemFont,
                         item.Enabled ? itemBrush : itemDisabledBrush,
                         textRect, _sf);
          }
          else
          {
            // Centres the caption and help-text block. Example: Height 55 and TextHeight 34 move
            // the block down (55 - 34) / 2 = 10 pixels.
            textRect.Y += (item.Height - item.TextHeight) / 2;
            {
              textRect.Height = _itemFont.Height;
              g.DrawString(item.Caption, _itemFont,
                           item.Enabled ? itemBrush : itemDisabledBrush,
                           textRect, _sf);
            }
            textRect.Y      += textRect.Height;
            // The help text gets the rest of the row below the caption line, minus the padding.
            textRect.Height  = itemRect.Height - textRect.Height - _padding;
            g.DrawString(item.Text, _itemFont,
                         item.Enabled ? itemHelpBrush : itemDisabledBrush,
                         textRect, _sfText);
          }

          if (item.Control is CommandBarPopup)
          {
            g.DrawDownArrow(itemRect.Right - 10,
                            itemRect.Y + itemRect.Height / 2, true);
          }
        }
      }

      if (_style != BackstageCommandListStyle.Separator)
      {
        // The right border is drawn on the last column of the visible width, so the arrow points
        // into whatever sits to the right of the list.
        int xPos = w - 1;

        // RobotStudio default gradient
        var colTransparent  = Color.FromArgb(  0, 215, 215, 215);
        var colRibbonBorder = Color.FromArgb(255, 215, 215, 215);
        var gp1 = new Point(xPos, yOffs);
        var gp2 = new Point(xPos, Height-1+yOffs);
        using Brush brush = Draw.GetGradientBrush(gp1, gp2,
                                         new Color[] { colTransparent,
                                                       colRibbonBorder,
                                                       colRibbonBorder,
                                                       colTransparent },
                                         new float[] { 0f, 0.1f, 0.9f, 1f });
        Pen pen = new Pen(brush);

        if (arrowItem != null)
        {
          int arrowHeight = DpiSupport.Adjust(7);
          // Forced odd so the arrow has a single middle row at yArrow; for example 8 becomes 7.
          if (arrowHeight % 2 == 0) arrowHeight--;

          int yArrow = arrowItem.Pos + arrowItem.Height / 2 + yOffs;
          // The border is drawn in two parts with a gap of arrowHeight above and below the arrow's
          // middle, so the arrow looks like a notch in it.
          g.DrawLine(pen, gp1, new Point(xPos, yArrow-arrowHeight));
          g.DrawLine(pen, new Point(xPos, yArrow+arrowHeight), gp2);

          for (int i = 0; i < arrowHeight; ++i)
          {
            // Fills a white triangle pointing left out of the border, one row above and one below
            // the middle line per step, covering the row highlight behind it.
            g.DrawLine(Pens.White, xPos - arrowHeight + i, yArrow - i, xPos, yArrow - i);
            g.DrawLine(Pens.White, xPos - arrowHeight + i, yArrow + i, xPos, yArrow + i);
          }

          pen.Dispose();
          // The outline is darker when the arrow marks the selected item and lighter when it only
          // follows the tracked item.
          pen = new Pen(arrowItem == _selectedItem ?
                        Color.FromArgb(194, 148, 60) : Color.FromArgb(206,186,135));

          g.DrawLine(pen, xPos, yArrow-arrowHeight, xPos-arrowHeight, yArrow);
          g.DrawLine(pen, xPos, yArrow+arrowHeight, xPos-arrowHeight, yArrow);

          // The coloured edge continues along the border over the rest of the item's height, so
          // the whole row is joined to the arrow.
          g.DrawLine(pen, xPos, arrowItem.Pos + yOffs, xPos, yArrow-arrowHeight);
          g.DrawLine(pen, xPos, yArrow+arrowHeight, xPos, arrowItem.Pos + arrowItem.Height + yOffs);
        }
        else
        {
          // Without an arrow, the full border is drawn only when there is no vertical scroll bar.
          if (!VerticalScroll.Visible) g.DrawLine(pen, gp1, gp2);
        }
        pen.Dispose();
      }
    }

    //----------------------------------------------------------------------

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      // Only marks the layout stale; ResizeRedraw already repaints, and the repaint rebuilds.
      _needRebuild = true;
    }

    //----------------------------------------------------------------------

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      SetTrackedItem(null);
    }

    //----------------------------------------------------------------------

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // Hovering over a header, or between items, passes null or a header, so any tracking is
      // cleared or kept by SetTrackedItem's rules.
      SetTrackedItem(ItemFromPos(e.X, e.Y));
    }

    //----------------------------------------------------------------------

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      if (e.Button != MouseButtons.Left) return;

      var item = ItemFromPos(e.X, e.Y);
      // Disabled buttons ignore clicks entirely and are never pressed.
      if (item == null || !item.Enabled) return;

      // Pressing clears the tracked item and freezes tracking until release, so moving the mouse
      // while the button is held does not move the highlight.
      SetPressedItem(item);

      var popup = item.Control as CommandBarPopup;
      if (popup != null)
      {
        var gallery = popup as CommandBarGalleryPopup;
        if (gallery != null)
        {
          // Gallery popups get items sized to the list's width, less 20 pixels, and a fixed height
          // of 40.
          gallery.GalleryItemSize = new Size(Width-20, 40);
        }
        // The popup opens directly below the clicked item as scrolled, in screen coordinates.
        var loc = PointToScreen(new Point(0, item.Pos+item.Height+(AutoScroll ? AutoScrollPosition.Y : 0)));
        // Popups open on mouse down; the later mouse up runs no command for them because
        // ExecuteItemCommand acts only on buttons.
        popup.Show(loc.X, loc.Y);
      }
    }

    //----------------------------------------------------------------------

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      // A release without an earlier press on an item here, for example after pressing outside,
      // does nothing.
      if (_pressedItem == null) return;

      if (e.Button != MouseButtons.Left) return;

      var item = _pressedItem;
      // Clearing the pressed item first lets tracking resume on the next mouse move.
      SetPressedItem(null);

      if (item != null && item.Enabled)
      {
        // In ArrowSelected style a single click only selects; the double click handler both
        // selects and executes.
        if (_style == BackstageCommandListStyle.ArrowSelected)
          SetSelectedItem(item);
        else
          ExecuteItemCommand(item);
      }
    }

    //----------------------------------------------------------------------

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
      base.OnMouseDoubleClick(e);
      if (_style == BackstageCommandListStyle.ArrowSelected)
      {
        BackstageCommandListItem item = ItemFromPos(e.X, e.Y);
        if (item != null && item.Enabled)
        {
          SetSelectedItem(item);
          ExecuteItemCommand(item);
        }
      }
    }

    //----------------------------------------------------------------------

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);

      // Arrow, Return and Space are handled only when no modifier key is held.
      if (e.Modifiers != 0) return;

      if (e.KeyCode == Keys.Up)
      {
        KeyboardNavigate(-1);
      }
      if (e.KeyCode == Keys.Down)
      {
        KeyboardNavigate(1);
      }
      if (e.KeyCode == Keys.Return ||
          e.KeyCode == Keys.Space)
      {
        KeyboardSelectItem();
      }
    }

    //----------------------------------------------------------------------

    void KeyboardSelectItem()
    {
      if (_trackedItem != null && _trackedItem.Enabled)
      {
        SetSelectedItem(_trackedItem);
        ExecuteItemCommand(_trackedItem);
      }
    }

    //----------------------------------------------------------------------

    void KeyboardNavigate(int dir)
    {
      // Navigation starts from the tracked item, or from the selected item when nothing is
      // tracked; with neither, arrow keys do nothing.
      var item = _trackedItem ?? _selectedItem;
      if (item == null) return;

      int curr = _items.IndexOf(item);
      while(true)
      {
        curr += dir;
        // Hitting either end of the list leaves the tracked item unchanged instead of wrapping
        // around.
        if (curr < 0 || curr >= _items.Count) break;
        item = _items[curr];
        // Headers and disabled items are skipped, so Down from the last button of a group moves to
        // the first enabled item after the next header.
        if (item.Enabled && !(item.Control is CommandBarHeader))
        {
          _trackedItem = item;
          Invalidate();
          break;
        }
      }
    }

    //----------------------------------------------------------------------

    protected override bool IsInputKey(Keys keyData)
    {
      // Marking Up and Down as input keys makes them reach OnKeyDown instead of moving focus to
      // another control.
      if (keyData == Keys.Up || keyData == Keys.Down)
        return true;
      return base.IsInputKey(keyData);
    }

    //----------------------------------------------------------------------

    protected override void OnGotFocus(EventArgs e)
    {
      if (_trackedItem == null)
      {
        // Gaining focus starts keyboard tracking at the first enabled non-header item, so Return
        // and Space have a target right away.
        SetTrackedItem(_items.Where(i => i.Enabled && !(i.Control is CommandBarHeader)).FirstOrDefault());
      }
      base.OnGotFocus(e);
    }

    //----------------------------------------------------------------------

    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);
      SetTrackedItem(null);
    }

    //----------------------------------------------------------------------

    void ExecuteItemCommand(BackstageCommandListItem item)
    {
      var btn = item.Control as CommandBarButton;
      if (btn != null)
      {
        // Only buttons have a command to raise; for headers and popups this method does nothing.
        EventDispatcher.RaiseExecuteCommandAsync(btn);
      }
    }

    //----------------------------------------------------------------------

    void SetSelectedItem(BackstageCommandListItem item)
    {
      if (_selectedItem != item)
      {
        _selectedItem = item;
        // Listeners are told only about a real change; setting the same item again raises nothing.
        if (SelectedItemChanged != null)
          SelectedItemChanged(this, EventArgs.Empty);
        Invalidate();
      }
    }

    //----------------------------------------------------------------------

    void SetTrackedItem(BackstageCommandListItem item)
    {
      // Headers can never be tracked; asking to track one leaves the current tracked item as it
      // is.
      if (item != null && item.Control is CommandBarHeader) return;

      // Don't set new tracked item if a mouse button is pressed
      if (_pressedItem != null) return;

      if (item != _trackedItem)
      {
        _trackedItem = item;
        if (TrackedItemChanged != null) TrackedItemChanged(this, EventArgs.Empty);
        Invalidate();
      }
    }

    //----------------------------------------------------------------------

    void SetPressedItem(BackstageCommandListItem item)
    {
      if (item != null && item.Control is CommandBarHeader) return;

      if (item != _pressedItem)
      {
        _pressedItem = item;
        // Pressing an item drops the hover item so only the pressed state is highlighted.
        _trackedItem = null;
        Invalidate();
      }
    }

    //----------------------------------------------------------------------

    BackstageCommandListItem ItemFromPos(int x, int y)
    {
      // Converts the control-relative y back to layout coordinates; subtracting the zero or
      // negative scroll position adds the scrolled distance.
      if (AutoScroll) y -= AutoScrollPosition.Y;

      foreach (BackstageCommandListItem item in _items)
      {
        // Each item is hit 2 pixels above and below its bounds, which exactly closes the 4-pixel
        // gap between buttons; where ranges overlap, the earlier item in the list wins.
        if (y >= item.Pos-2 && y < item.Pos + item.Height+2) return item;
      }

      return null;
    }

    //----------------------------------------------------------------------

    class BackstageCommandListAccessibleObject : ControlAccessibleObject
    {
      BackstageCommandList _list;
      public BackstageCommandListAccessibleObject(BackstageCommandList list) : base(list)
      {
        _list = list;
      }

      //----------------------------------------------------------------------

      public override AccessibleRole Role
      {
        get { return AccessibleRole.Pane; }
      }

      //----------------------------------------------------------------------

      public override string Name
      {
        get { return _list.Name; }
      }

      //----------------------------------------------------------------------

      public override int GetChildCount()
      {
        // Children are the items from the last layout, so controls dropped for lack of height or
        // skipped in Rebuild are not exposed.
        return _list._items.Count;
      }

      //----------------------------------------------------------------------

      public override AccessibleObject GetChild(int index)
      {
        // A new wrapper is created on each call; the index must be within the current item count
        // or the list indexer throws.
        return new BackstageCommandListItemAccessibleObject(_list, _list._items[index]);
      }
    }

    //----------------------------------------------------------------------

    protected override AccessibleObject CreateAccessibilityInstance()
    {
      return new BackstageCommandListAccessibleObject(this);
    }

    //----------------------------------------------------------------------

    class BackstageCommandListItemAccessibleObject : AccessibleObject
    {
      public BackstageCommandListItemAccessibleObject(BackstageCommandList list,
                                                      BackstageCommandListItem item)
      {
        _list = list;
        _item = item;
      }

      //----------------------------------------------------------------------

      public override string Name
      {
        get
        {
          // Header names carry the caption; other items use the control id, or the caption when
          // the id is empty, so the name stays non-empty for automation lookups.
          if (_item.Control is CommandBarHeader) return "Header_" + _item.Caption;
          string id = _item.Control.Id;
          if (string.IsNullOrEmpty(id) ||
              _item.Control is CommandBarButtonGroup)
            id = _item.Caption;
          return "CmdList_" + id;
        }
      }

      //----------------------------------------------------------------------

      public override AccessibleRole Role
      {
        get { return AccessibleRole.MenuItem; }
      }

      //----------------------------------------------------------------------

      public override Rectangle Bounds
      {
        get
        {
          // Bounds use the layout position moved by the scroll offset, as the item is drawn.
          Rectangle r = new Rectangle(0, _item.Pos + (_list.AutoScroll ? _list.AutoScrollPosition.Y : 0), _list.Width, _item.Height);
          // Offsets the client-relative rectangle by the control's screen origin, because
          // accessibility bounds are in screen coordinates.
          r.Offset(_list.PointToScreen(new Point()));
          return r;
        }
      }

      BackstageCommandList _list;
      BackstageCommandListItem _item;
    }
  }

  //////////////////////////////////////////////////////////////////////////

  class BackstageHeader : Control
  {
    Font _headerFont;

    static StringFormat _stringFormat;

    int _headerHeight;
    bool _underline;

    static BackstageHeader()
    {
      _stringFormat = new StringFormat(StringFormat.GenericDefault);
      _stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
    }

    //----------------------------------------------------------------------

    public BackstageHeader(string text) : this(text, 11, true) { }

    //----------------------------------------------------------------------

    public BackstageHeader(string text, int fontSize, bool bold)
    {
      Text = text;
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.Selectable, false);

      _headerFont = new Font(Font.FontFamily, fontSize,
                             bold ? FontStyle.Bold : FontStyle.Regular);
      // 13 pixels beyond the font height give room for the text and the dotted rule 8 pixels above
      // the bottom.
      _headerHeight = _headerFont.Height + 13;
      // Only headers larger than 10 points get the dotted underline, so the default 11-point bold
      // header has it and smaller sub-headers do not.
      _underline = fontSize > 10;
      Height = _headerHeight;
      // The control is one pixel taller than the text area when underlined.
      if (_underline) Height += 1;
    }

    //----------------------------------------------------------------------

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      using Brush brush = new SolidBrush(Color.FromArgb(90,  90,  90));
      e.Graphics.DrawString(Text, _headerFont, brush,
                            new Rectangle(0,0,Width,_headerHeight), _stringFormat);

      if (_underline)
      {
        using Pen pen = new Pen(Color.FromArgb(192, 192, 192));
        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
        pen.DashPattern = new float[] { 2, 2 };
        pen.DashCap = System.Drawing.Drawing2D.DashCap.Round;
        pen.Width = 1;
        // Uses the same dotted rule and 10-pixel right margin as the headers drawn inside
        // BackstageCommandList, so both kinds of header look the same.
        e.Graphics.DrawLine(pen, 0, _headerHeight - 8, Width - 10, _headerHeight - 8);
      }
    }
  }

  //////////////////////////////////////////////////////////////////////////
}
