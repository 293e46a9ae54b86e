/*
 * Provides two attached properties for ComboBox, MaxLength and IMEEnable, whose values are applied
 * to the combo box's editable text box part rather than to the combo box itself. Each change
 * callback subscribes a Loaded handler. When the control loads, that handler applies the template,
 * looks up PART_EditableTextBox through TryFindChild and copies the setting onto it. Setting
 * either property on an object that is not a ComboBox does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Extensions;

namespace RG.WPF.Toolkit.Controls.Helper
{
    public class ComboBoxHelper
    {
        /// <summary>
        /// No default is given, so the value starts at the int default of 0. The callback runs only
        /// when the value changes, so setting 0 does nothing.
        /// </summary>
        public static DependencyProperty MaxLengthProperty = DependencyProperty.RegisterAttached("MaxLength", typeof(int), typeof(ComboBoxHelper), new UIPropertyMetadata(OnMaxLengthChanged));

        public static int GetMaxLength(DependencyObject obj)
        {
            return (int)obj.GetValue(MaxLengthProperty);
        }

        public static void SetMaxLength(DependencyObject obj, int value)
        {
            obj.SetValue(MaxLengthProperty, value);
        }
        private static void OnMaxLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox comboBox = d as ComboBox;
            if (comboBox != null)
            {
                // The lambda captures e, so the value applied on Loaded is the one from this
                // particular change.
                comboBox.Loaded += (s, arg) =>
                {
                    
                    // Applying the template first builds the visual tree, so the named part can
                    // exist before the lookup.
                    comboBox.ApplyTemplate();
                    TextBox textBox = null;
                    if (comboBox.TryFindChild("PART_EditableTextBox", out textBox))
                    {
                        // The boxed int from e.NewValue is written straight into the text box's
                        // own MaxLength, where 0 means no limit.
                        textBox.SetValue(TextBox.MaxLengthProperty,e.NewValue);
                    }
                };
            }
        }


        /// <summary>
        /// The default is true, so the callback, and with it any change to the text box, happens
        /// only once the value is set to false or later back to true.
        /// </summary>
        public static DependencyProperty IMEEnableProperty = DependencyProperty.RegisterAttached("IMEEnable", typeof(bool), typeof(ComboBoxHelper), new FrameworkPropertyMetadata(true, OnIMEEnableChanged));
        public static bool GetIMEEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(IMEEnableProperty);
        }
        public static void SetIMEEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(IMEEnableProperty, value);
        }

        private static void OnIMEEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComboBox comboBox = d as ComboBox;
            if (comboBox != null)
            {
                comboBox.Loaded += (s, arg) =>
                {
                    try {
                        comboBox.ApplyTemplate();

                        TextBox textBox = null;
                        if (comboBox.TryFindChild("PART_EditableTextBox", out textBox))
                        {
                            // NewValue is a boxed bool, and Equals compares it by value. True
                            // allows the input method with no preferred state; false turns the
                            // input method off and disables it.
                            if (e.NewValue.Equals(true))
                            {
                                textBox.SetValue(InputMethod.PreferredImeStateProperty, InputMethodState.DoNotCare);
                                textBox.SetValue(InputMethod.IsInputMethodEnabledProperty, true);
                            } 
                            else
                            {
                                textBox.SetValue(InputMethod.PreferredImeStateProperty, InputMethodState.Off);
                                textBox.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
                            }                       
                        }                      
                    }
                    catch (Exception)
                    {
                        
                        // Any exception from the template or the lookup is rethrown unchanged,
                        // keeping its stack trace.
                        throw;
                    }
                };
            }
        }
     
    }
}
