/*
 * Draws a tab strip down the left side whose headers are pictures rather than text. Each tab after
 * the first shows a bitmap from one of two parallel image lists, and the selected tab uses the
 * second list. SetControlType refills both lists for a numbered layout and, when the chosen
 * language has changed, can swap entries for bitmaps looked up by name in the localization
 * resource manager. OnPaint fills a side panel and stores the paint Graphics in a field before
 * calling DrawTabButton, which draws through that field, so DrawTabButton only works inside a
 * paint. Colour setters drop cached brushes and pens so that lazy getters rebuild them, and
 * WndProc edits the display rectangle while the tab at index 6 is selected.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using IDComponent.Utility;
using IDComponent.Localization;

namespace UserControls
{
    public class TabControlEx : TabControl
    {
        /// <summary>
        /// Backing fields for the header size properties; the setters also push these values into
        /// ItemSize, so the field and ItemSize change together only when the properties are used.
        /// </summary>
        private int _HeaderWidth;
        private int _HeaderHeight;
        private ContentAlignment _HeaderAlignment;
        private Padding _HeaderPadding;
        private Font _HeaderFont;
        private Color _HeaderBackColor;
        /// <summary>
        /// Lazily built from _HeaderBackColor by the HeaderBackBrush getter. The colour setter
        /// disposes it and sets it to null, so the next read builds a brush in the new colour.
        /// </summary>
        private SolidBrush _HeaderBackBrush;
        private Color _HeaderBorderColor;
        /// <summary>
        /// Cached pen for HeaderBorderColor, built on first read of HeaderPen and discarded
        /// whenever the border colour actually changes.
        /// </summary>
        private System.Drawing.Pen _HeaderBackPen;
        private Color _HeaderForeColor;
        private SolidBrush _HeaderForeBrush;
        private Color _HeaderSelectedBackColor;
        private SolidBrush _HeaderSelectedBackBrush;
        private Color _HeaderSelectedForeColor;
        private Brush _HeaderSelectedForeBrush;
        /// <summary>
        /// Holds the value returned by the BackColor override, which keeps it here rather than in
        /// the base control.
        /// </summary>
        private System.Drawing.Color _BackColor;
        private System.Drawing.SolidBrush _BackBrush;
        /// <summary>
        /// Layout number last passed to SetControlType; it is 0 until then, and 0 or any unlisted
        /// number selects the default image set.
        /// </summary>
        private int controlType;
        /// <summary>
        /// Static, so all instances share these images and brushes, and every constructor call
        /// reassigns them.
        /// </summary>
        static Image shadowLeft;
        static Image shadowdown;
        static Image shadowRight;
        static TextureBrush shadowLeftBrush;
        static TextureBrush shadowDownBrush;
        static TextureBrush shadowRightBrush;

        [DefaultValue(100)]
        public int HeaderWidth
        {
            get { return _HeaderWidth; }
            // The width is written into ItemSize.Height and the height into ItemSize.Width. This
            // matches the Left alignment set in the constructor, under which tab items are laid
            // out on their side. The other ItemSize component is kept as it is.
            set
            {
                _HeaderWidth = value;
                ItemSize = new Size(ItemSize.Width, value);
            }
        }

        [DefaultValue(32)]
        public int HeaderHeight
        {
            get { return _HeaderHeight; }
            set
            {
                // Mirrors HeaderWidth: the height goes into ItemSize.Width, and ItemSize.Height is
                // left unchanged.
                _HeaderHeight = value;
                ItemSize = new Size(value, ItemSize.Height);
            }
        }


        [DefaultValue(typeof(ContentAlignment), "ContentAlignment.MiddleLeft")]
        public ContentAlignment HeaderAlignment
        {
            get { return _HeaderAlignment; }
            set
            {
                _HeaderAlignment = value;
                // Only a repaint is needed because the value is read at draw time and nothing is
                // cached from it.
                this.Invalidate();
            }
        }

        [DefaultValue(typeof(Padding), "3,3,3,3")]
        public Padding HeaderPadding
        {
            get { return _HeaderPadding; }
            set
            {
                _HeaderPadding = value;
                this.Invalidate();
            }
        }

        [DefaultValue(typeof(Color), "White")]
        public Color HeaderBorderColor
        {
            get { return _HeaderBorderColor; }
            set
            {
                // Color.Equals also compares the colour's name and known-colour state, not only
                // its ARGB value. For example, Color.White and Color.FromArgb(255, 255, 255, 255)
                // count as different here, so switching between them still drops the pen and
                // repaints.
                if (!value.Equals(_HeaderBorderColor))
                {
                    _HeaderBorderColor = value;
                    if (_HeaderBackPen != null)
                    {
                        // The pen is disposed and set to null instead of being recoloured, so
                        // HeaderPen creates a new one from the new colour the next time it is
                        // read.
                        _HeaderBackPen.Dispose();
                        _HeaderBackPen = null;
                    }
                    this.Invalidate();
                }
            }
        }
        
        [DefaultValue(typeof(Color), "LightBlue")]
        public Color HeaderBackColor
        {
            get { return _HeaderBackColor; }
            set
            {
                if (!value.Equals(_HeaderBackColor))
                {
                    // Same pattern as HeaderBorderColor: store the colour, drop the cached brush
                    // and repaint. An equal value does nothing, not even an Invalidate.
                    _HeaderBackColor = value;
                    if (_HeaderBackBrush != null)
                    {
                        _HeaderBackBrush.Dispose();
                        _HeaderBackBrush = null;
                    }
                    this.Invalidate();
                }
            }
        }

        private SolidBrush HeaderBackBrush
        {
            get
            {
                // Created on first use after construction or after a colour change, so the brush
                // always reflects the current HeaderBackColor.
                if (_HeaderBackBrush == null)
                {
                    _HeaderBackBrush = new SolidBrush(HeaderBackColor);
                }
                return _HeaderBackBrush;
            }
        }

        private System.Drawing.Pen HeaderPen
        {
            get
            {
                if (_HeaderBackPen == null)
                {
                    _HeaderBackPen = new System.Drawing.Pen(HeaderBorderColor);
                }
                return _HeaderBackPen;
            }
        }

        [DefaultValue(typeof(Color), "Black")]
        public Color HeaderForeColor
        {
            get { return _HeaderForeColor; }
            set
            {
                if (!value.Equals(_HeaderForeColor))
                {
                    _HeaderForeColor = value;
                    if (_HeaderForeBrush != null)
                    {
                        _HeaderForeBrush.Dispose();
                        _HeaderForeBrush = null;
                    }
                    this.Invalidate();
                }
            }
        }

        private SolidBrush HeaderForeBrush
        {
            get
            {
                if (_HeaderForeBrush == null)
                {
                    _HeaderForeBrush = new SolidBrush(HeaderForeColor);
                }
                return _HeaderForeBrush;
            }
        }

        [DefaultValue(typeof(Color), "White")]
        public Color HeaderSelectedBackColor
        {
            get { return _HeaderSelectedBackColor; }
            set
            {
                if (!value.Equals(_HeaderSelectedBackColor))
                {
                    _HeaderSelectedBackColor = value;
                    if (_HeaderSelectedBackBrush != null)
                    {
                        _HeaderSelectedBackBrush.Dispose();
                        _HeaderSelectedBackBrush = null;
                    }
                    this.Invalidate();
                }
            }
        }

        private SolidBrush HeaderSelectedBackBrush
        {
            get
            {
                if (_HeaderSelectedBackBrush == null)
                {
                    _HeaderSelectedBackBrush = new SolidBrush(HeaderSelectedBackColor);
                }
                return _HeaderSelectedBackBrush;
            }
        }

        [DefaultValue(typeof(Color), "Black")]
        public Color HeaderSelectedForeColor
        {
            get { return _HeaderSelectedForeColor; }
            set
            {
                if (!value.Equals(_HeaderSelectedForeColor))
                {
                    _HeaderSelectedForeColor = value;
                    if (_HeaderSelectedForeBrush != null)
                    {
                        _HeaderSelectedForeBrush.Dispose();
                        _HeaderSelectedForeBrush = null;
                    }
                    this.Invalidate();
                }
            }
        }

        private SolidBrush HeaderSelectedForeBrush
        {
            get
            {
                if (_HeaderSelectedForeBrush == null)
                {
                    _HeaderSelectedForeBrush = new SolidBrush(HeaderSelectedForeColor);
                }
                // The field is typed as Brush, but the getter only ever assigns a SolidBrush to
                // it, so this cast holds.
                return (SolidBrush)_HeaderSelectedForeBrush;
            }
        }

        public Font HeaderFont
        {
            get { return _HeaderFont; }
            set
            {
                // The Font object itself is stored, and nothing is copied or cloned. A change to
                // the control's Font after construction does not reach this field.
                _HeaderFont = value;
                this.Invalidate();
            }
        }

        [DefaultValue(typeof(Color), "White")]
        [Browsable(true)]
        public override Color BackColor
        {
            // Overridden so that BackColor reads and writes _BackColor instead of the base
            // control's value. The base class therefore keeps its own, separate colour.
            get
            {
                return _BackColor;
            }
            set
            {
                // For Color, != compares the same way as Equals, including the name, so a
                // differently named but equal ARGB colour still counts as a change.
                if (_BackColor != value)
                {
                    _BackColor = value;
                    if (_BackBrush != null)
                    {
                        _BackBrush.Dispose();
                        _BackBrush = null;
                    }
                    this.Invalidate();
                }
            }
        }

        public TabControlEx()
        {
            // The field starts at 200 even though the attribute declares 100, so the designer
            // treats 200 as a non-default value to serialize.
            _HeaderWidth = 200;
            _HeaderAlignment = ContentAlignment.MiddleLeft;
            _HeaderPadding = new Padding(3);
            _BackColor = Color.White;
            _HeaderBorderColor = Color.White;
            // Takes the Font object the control has at construction time as the header font.
            _HeaderFont = this.Font;
            _HeaderForeColor = Color.Black;

            _HeaderBackColor = Color.LightBlue;
            _HeaderSelectedBackColor = Color.White;
            _HeaderSelectedForeColor = Color.Black;

            // Owner drawing, a fixed tab size and left alignment are set before ItemSize, so the
            // size below is applied with the final layout already in place.
            DrawMode = TabDrawMode.OwnerDrawFixed;
            SizeMode = TabSizeMode.Fixed;
            Alignment = TabAlignment.Left;

            // _HeaderHeight has not been assigned yet and is still 0, so with _HeaderWidth at 200
            // this passes a Size of 0 by 200. The properties are read rather than the fields, but
            // neither getter does more than return its field.
            ItemSize = new Size(HeaderHeight, HeaderWidth);

            // With AllPaintingInWmPaint and UserPaint both set, the control paints itself through
            // OnPaint, and background erasing is folded into the same paint message.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);

            // Double buffering together with ResizeRedraw makes every resize repaint the whole
            // control from an off-screen buffer, so the side panel and header pictures are redrawn
            // at the new size.
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);

            controlType = 0;

            // Both lists must exist before any paint or SetControlType call, because DrawTabButton
            // and SetControlType index into them without creating them.
            m_Images = new System.Collections.Generic.List<System.Drawing.Image>();
            m_SelectedImages = new System.Collections.Generic.List<System.Drawing.Image>();

            // Default set of six pictures for tabs 1 to 6. Tab 0 never gets a picture, because
            // DrawTabButton maps tab i to list entry i - 1.
            m_Images.Add(global::UserControls.Properties.Resources.idbak);
            m_Images.Add(global::UserControls.Properties.Resources.idrst);
            m_Images.Add(global::UserControls.Properties.Resources.idsch);
            m_Images.Add(global::UserControls.Properties.Resources.valvotro);
            m_Images.Add(global::UserControls.Properties.Resources.idserver);
            m_Images.Add(global::UserControls.Properties.Resources.idserver);

            // Must stay parallel to m_Images. DrawTabButton takes entry i - 1 from this list for
            // the selected tab and from m_Images for the others.
            m_SelectedImages.Add(global::UserControls.Properties.Resources.idbak_sel);
            m_SelectedImages.Add(global::UserControls.Properties.Resources.idrst_sel);
            m_SelectedImages.Add(global::UserControls.Properties.Resources.idsch_sel);
            m_SelectedImages.Add(global::UserControls.Properties.Resources.valvotro_sel);
            m_SelectedImages.Add(global::UserControls.Properties.Resources.idserver_sel);
            m_SelectedImages.Add(global::UserControls.Properties.Resources.idserver_sel);

            gradientBottom1 = Color.FromArgb(255, 227, 237, 244);

            shadowLeft = UserControls.Properties.Resources.tshadowleft;
            shadowdown = UserControls.Properties.Resources.tshadowdown;
            shadowRight = UserControls.Properties.Resources.tshadowright;

            gradientTop1 = Color.FromArgb(100, 228, 238, 246);
            gradientTop2 = Color.FromArgb(255, 211, 227, 238);

            gradientBottom2 = Color.FromArgb(255, 211, 227, 238);

            // Tile wrap mode repeats each shadow image across whatever area the brush fills.
            shadowLeftBrush = new TextureBrush(shadowLeft, System.Drawing.Drawing2D.WrapMode.Tile);
            shadowDownBrush = new TextureBrush(shadowdown, System.Drawing.Drawing2D.WrapMode.Tile);
            shadowRightBrush = new TextureBrush(shadowRight, System.Drawing.Drawing2D.WrapMode.Tile);
        }


        private System.Collections.Generic.List<Image> m_Images;
        private System.Collections.Generic.List<Image> m_SelectedImages;

        /// <summary>
        /// Looks up the named object in the localization resource manager and casts it to Bitmap. A
        /// missing name yields null through GetObject. Any exception, such as a failed cast, is
        /// written to the console and also ends in null, so callers treat null as "keep the
        /// built-in picture".
        /// </summary>
        private System.Drawing.Bitmap GetResourceObject(string imgName)
        {
            System.Drawing.Bitmap imgObject = null;
            try
            {
                imgObject = (Bitmap)LocalizationResourceManager.Instance.resourceManager.GetObject(imgName);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return imgObject;
        }


        /// <summary>
        /// Rebuilds both image lists for a numbered layout, then repaints. The lists are cleared
        /// first, so the previous layout's pictures never remain behind the new ones. The number of
        /// entries added decides how many tabs after the first get a picture.
        /// </summary>
        public void SetControlType(int nControlType)
        {
            try
            {
                Bitmap img = null;
                // Supplies the per-layout lists of resource names that are used to swap in
                // localized pictures below.
                LocalizationConstants localeConstants = new LocalizationConstants();
                controlType = nControlType;

                m_Images.Clear();
                m_SelectedImages.Clear();

                switch (controlType)
                {
                    case 1:
                        m_Images.Add(global::UserControls.Properties.Resources.gen);
                        m_Images.Add(global::UserControls.Properties.Resources.exl);
                        m_Images.Add(global::UserControls.Properties.Resources.adv);
                        m_Images.Add(global::UserControls.Properties.Resources.net);

                        m_SelectedImages.Add(global::UserControls.Properties.Resources.gen_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.exl_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.adv_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.net_sel);

                        // Localized pictures are only loaded when the language chosen before
                        // differs from the current one; otherwise the built-in bitmaps just added
                        // are kept.
                        if (LocalizationResourceManager.Instance.UserChosenPrevLanguage != LocalizationResourceManager.Instance.UserChosenLanguage)
                        {
                            // Name i replaces picture i. A name that resolves to null leaves the
                            // built-in picture in place. A name list longer than the image list
                            // makes the indexer throw, and that exception reaches the caller
                            // through the catch below.
                            List<string> listImages = localeConstants.PreferenceTabImages;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_Images[i] = (Bitmap)img;
                                }
                            }
                            // The selected-state names are applied the same way to
                            // m_SelectedImages, so the two lists stay index-aligned as long as
                            // both name lists follow the same order.
                            listImages = localeConstants.PreferenceSelectedTabImages;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_SelectedImages[i] = (Bitmap)img;
                                }
                            }
                        }

                        gradientBottom1 = Color.FromArgb(255, 227, 237, 244);
                        break;
                        
                    case 2:
                        // Layout 2 has only two pictures and no localized replacement, so tabs 1
                        // and 2 get pictures whatever the language.
                        m_Images.Add(global::UserControls.Properties.Resources.gen);
                        m_Images.Add(global::UserControls.Properties.Resources.exl);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.gen_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.exl_sel);
                        gradientBottom1 = Color.FromArgb(238, 244, 249);
                        break;
                    case 3:
                        m_Images.Add(global::UserControls.Properties.Resources.ibp_main_bak);
                        m_Images.Add(global::UserControls.Properties.Resources.ibp_main_rest);
                        m_Images.Add(global::UserControls.Properties.Resources.ibp_main_log);

                        m_SelectedImages.Add(global::UserControls.Properties.Resources.ibp_main_bak_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.ibp_main_rest_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.ibp_main_log_sel);

                        gradientBottom1 = Color.FromArgb(231, 240, 246);
                        break;
                    case 4:
                        // The cloud-drive flag moves the same picture either to the front or to
                        // the fourth slot. When it is true, the order is valvotro_new, idbak,
                        // idrst, idsch, idserver, idsettings_new. When it is false, the order is
                        // idbak, idrst, idsch, valvotro_new, idserver, idsettings_new. Either way
                        // there are six pictures.
                        if (UtilDedup.Instance.IsCloudDrive) {
                            m_Images.Add(global::UserControls.Properties.Resources.valvotro_new);
                        }
                        m_Images.Add(global::UserControls.Properties.Resources.idbak);
                        m_Images.Add(global::UserControls.Properties.Resources.idrst);
                        m_Images.Add(global::UserControls.Properties.Resources.idsch);
                        if (!UtilDedup.Instance.IsCloudDrive)
                        {
                            m_Images.Add(global::UserControls.Properties.Resources.valvotro_new);
                        }
                        m_Images.Add(global::UserControls.Properties.Resources.idserver);
                        m_Images.Add(global::UserControls.Properties.Resources.idsettings_new);

                        // The selected list repeats the same conditional placement, so entry i in
                        // both lists refers to the same tab in either mode.
                        if (UtilDedup.Instance.IsCloudDrive)
                        {
                            m_SelectedImages.Add(global::UserControls.Properties.Resources.valvotro_new_sel);
                        }
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idbak_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idrst_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idsch_sel);
                        if (!UtilDedup.Instance.IsCloudDrive)
                        {
                            m_SelectedImages.Add(global::UserControls.Properties.Resources.valvotro_new_sel);
                        }
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idserver_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idsettings_new_sel);

                        // The localized names here are applied by position onto whichever order
                        // the cloud-drive flag produced, so name i always lands on slot i of that
                        // order.
                        if (LocalizationResourceManager.Instance.UserChosenPrevLanguage != LocalizationResourceManager.Instance.UserChosenLanguage)
                        {
                            List<string> listImages = localeConstants.BriveDorTabImages;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_Images[i] = (Bitmap)img;
                                }
                            }
                            listImages = localeConstants.BriveDorTabSelectedImages;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_SelectedImages[i] = (Bitmap)img;
                                }
                            }
                        }

                        gradientBottom1 = Color.FromArgb(255, 227, 237, 244);
                        break;
                    case 5:
                        m_Images.Add(global::UserControls.Properties.Resources.idp_main_bak);
                        m_Images.Add(global::UserControls.Properties.Resources.idp_main_rest);
                        m_Images.Add(global::UserControls.Properties.Resources.idp_main_log);

                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idp_main_bak_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idp_main_rest_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idp_main_log_sel);

                        gradientBottom1 = Color.FromArgb(231, 240, 246);
                        break;
                    case 6:
                        // Same built-in pictures and localized name lists as the default branch.
                        m_Images.Add(global::UserControls.Properties.Resources.bak);
                        m_Images.Add(global::UserControls.Properties.Resources.rst);
                        m_Images.Add(global::UserControls.Properties.Resources.sch);
                        m_Images.Add(global::UserControls.Properties.Resources.server);
                        m_Images.Add(global::UserControls.Properties.Resources.idsettings);

                        m_SelectedImages.Add(global::UserControls.Properties.Resources.bak_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.rst_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.sch_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.server_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idsettings_sel);

                        if (LocalizationResourceManager.Instance.UserChosenPrevLanguage != LocalizationResourceManager.Instance.UserChosenLanguage)
                        {
                            List<string> listImages = localeConstants.ElmeRaTabImages;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_Images[i] = (Bitmap)img;
                                }
                            }
                            listImages = localeConstants.ElmeRaSelectedTabImages;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_SelectedImages[i] = (Bitmap)img;
                                }
                            }
                        }
                        gradientBottom1 = Color.FromArgb(255, 227, 237, 244);
                        break;
                    case 7:
                        // Five pictures: the id-prefixed set with idsettings instead of the
                        // valvotro entry. Localized names come from the private-cloud lists.
                        m_Images.Add(global::UserControls.Properties.Resources.idbak);
                        m_Images.Add(global::UserControls.Properties.Resources.idrst);
                        m_Images.Add(global::UserControls.Properties.Resources.idsch);
                        m_Images.Add(global::UserControls.Properties.Resources.idserver);
                        m_Images.Add(global::UserControls.Properties.Resources.idsettings);
                        

                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idbak_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idrst_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idsch_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idserver_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idsettings_sel);

                        if (LocalizationResourceManager.Instance.UserChosenPrevLanguage != LocalizationResourceManager.Instance.UserChosenLanguage)
                        {
                            List<string> listImages = localeConstants.BriveDorTabImagesPrivateCloud;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_Images[i] = (Bitmap)img;
                                }
                            }
                            listImages = localeConstants.BriveDorTabSelectedImagesPrivateCloud;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_SelectedImages[i] = (Bitmap)img;
                                }
                            }
                        }
                        gradientBottom1 = Color.FromArgb(255, 227, 237, 244);
                        break;

                    default:
                        // Reached for 0, which is the value before any call, and for every number
                        // that no case lists.
                        m_Images.Add(global::UserControls.Properties.Resources.bak);
                        m_Images.Add(global::UserControls.Properties.Resources.rst);
                        m_Images.Add(global::UserControls.Properties.Resources.sch);
                        m_Images.Add(global::UserControls.Properties.Resources.server);
                        m_Images.Add(global::UserControls.Properties.Resources.idsettings);

                        m_SelectedImages.Add(global::UserControls.Properties.Resources.bak_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.rst_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.sch_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.server_sel);
                        m_SelectedImages.Add(global::UserControls.Properties.Resources.idsettings_sel);

                        if (LocalizationResourceManager.Instance.UserChosenPrevLanguage != LocalizationResourceManager.Instance.UserChosenLanguage)
                        {
                            List<string> listImages = localeConstants.ElmeRaTabImages;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_Images[i] = (Bitmap)img;
                                }
                            }
                            listImages = localeConstants.ElmeRaSelectedTabImages;
                            for (int i = 0; i < listImages.Count; i++)
                            {
                                img = GetResourceObject(listImages[i]);
                                if (img != null)
                                {
                                    m_SelectedImages[i] = (Bitmap)img;
                                }
                            }
                        }
                        gradientBottom1 = Color.FromArgb(255, 227, 237, 244);
                        break;
                }
                // Repaint so that DrawTabButton picks up the new lists.
                this.Invalidate();
            }
            catch
            {
                // Rethrows the original exception unchanged. A failure part-way leaves the lists
                // cleared and only partly refilled, and no repaint is requested.
                throw;
            }
        }

        /// <summary>
        /// Bounds of the last tab as reported by GetTabRect. With no pages the index is -1, which
        /// GetTabRect rejects with an ArgumentOutOfRangeException.
        /// </summary>
        public Rectangle LastTabBounds
        {
            get
            {
                return GetTabRect(TabPages.Count - 1);
            }
        }

        /// <summary>
        /// Tab control message that asks for the display rectangle to be converted to or from the
        /// window rectangle; the RECT travels in lParam.
        /// </summary>
        const int TCM_ADJUSTRECT = 0x1328;

        protected override void WndProc(ref Message m)
        {
            // Hide the tab headers when user select
            if (m.Msg == TCM_ADJUSTRECT && SelectedIndex == 6)
            {
                // Reads the RECT from lParam, moves its left and top edges, and writes it back
                // before base.WndProc runs, so the default handling works on the edited rectangle.
                // For example, with Left 10 and Margin.Left 3, rc.Left becomes 9; with Top 20 and
                // Margin.Top 3, rc.Top becomes 16. Passing true to StructureToPtr lets the
                // marshaller free any old contents at that address first.
                UtilDeclare.RECT rc = (UtilDeclare.RECT)m.GetLParam(typeof(UtilDeclare.RECT));
                rc.Left = Left - Margin.Left + 2;
                rc.Top = Top - Margin.Top - 1;
                System.Runtime.InteropServices.Marshal.StructureToPtr(rc, m.LParam, true);
            }
            base.WndProc(ref m);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = null;
            try
            {
                // Paints in three layers: two solid fills for the side panel, then the header
                // pictures, then base.OnPaint. Because UserPaint is set, base.OnPaint raises the
                // Paint event, so any handlers draw on top of both layers.
                SolidBrush startBrush;
                graphics = e.Graphics;
                // DrawTabButton takes no parameters and draws through this field, so the field has
                // to be set before that call.
                this.graphics = e.Graphics;

                // Draw Top Part
                System.Drawing.Rectangle rect = TabPages.Count > 0 ? GetTabRect(TabPages.Count / 2) : Rectangle.Empty;

                // The blue side panel is sized from the bottom of the middle tab (Count / 2); with
                // no pages an empty rectangle stands in for it. The width
                // stops 5 pixels short of HeaderWidth.
                Rectangle topRectangle = new Rectangle(0, 0, HeaderWidth - 5, this.Height - rect.Bottom);
                // The first fill covers the full height minus the bottom of the middle tab,
                // GetTabRect(Count / 2). For example, with 7 pages the tab at index 3 is used. If
                // its bottom is 250 in a 400-pixel-tall control, the fill is 150 high and
                // HeaderWidth - 5 wide, which is 195 for 200. With no pages, rect is empty, its
                // Bottom is 0, and the fill covers the full height.
                if (topRectangle.Width > 0 && topRectangle.Height > 0)
                {
                    startBrush = new SolidBrush(Color.FromArgb(0, 113, 188));
                    graphics.FillRectangle(startBrush, topRectangle);
                }

                // The second fill starts one pixel above the middle tab's bottom and is 10 pixels
                // taller than the first. The size checks skip drawing when a dimension comes out
                // zero or, for the first fill, negative.
                Rectangle topPageRectangle = new Rectangle(0, rect.Bottom - 1, HeaderWidth - 5, this.Height - rect.Bottom + 10);
                if (topPageRectangle.Height != 0 && topPageRectangle.Width != 0)
                {
                    startBrush = new SolidBrush(Color.FromArgb(0, 113, 188));
                    graphics.FillRectangle(startBrush, topPageRectangle);
                }

                // Draw Buttons
                DrawTabButton();

                // Called last, so the panel and pictures are already on the surface when Paint
                // handlers run.
                base.OnPaint(e);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Valid only during the OnPaint call that set it, because the Graphics belongs to that
        /// PaintEventArgs.
        /// </summary>
        private Graphics graphics;

        Color gradientTop1;
        Color gradientTop2;

        Color gradientBottom1;

        Color gradientBottom2;


        /// <summary>
        /// Draws a picture over each tab header except the first, chosen from the selected list for
        /// the current tab and from the normal list for the rest. Each picture is drawn at its own
        /// size, with its top-left corner one pixel left of the tab rectangle's, so a picture
        /// larger than the tab spills past it.
        /// </summary>
        private void DrawTabButton()
        {
            Rectangle rect = new Rectangle();
            try
            {
                foreach (TabPage t in this.TabPages)
                {
                    // Gives the page's index in TabPages; that index is used both for GetTabRect
                    // and, minus one, for the image lists.
                    int select = this.TabPages.IndexOf(t);

                    // Tab 0 is skipped, so list entry 0 belongs to tab 1. For example, four
                    // pictures from layout 1 cover tabs 1 to 4.
                    if (select != 0 && m_Images != null && m_Images.Count > 0)
                    {
                        // When there are more tabs than pictures, this indexer throws at the first
                        // tab past the list. The empty catch below then ends the whole loop, so
                        // that tab and all later ones get no picture.
                        Image image = m_Images[select-1];

                        rect = this.GetTabRect(select);
                        // The selected picture is taken only for the current page, so both lists
                        // need an entry at every drawn index.
                        if (t.Equals(this.SelectedTab))
                        {
                            image = m_SelectedImages[select-1];
                        }

                        // Draw image
                        Rectangle rectImage = new Rectangle(rect.Left - 1, rect.Top, image.Width, image.Height);
                        // Draws through the Graphics stored by OnPaint. Calling this method
                        // outside a paint would use whatever Graphics the last paint left behind.
                        graphics.DrawImage(image, rectImage);
                    }
                }
            }
            catch { }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
    }
}
