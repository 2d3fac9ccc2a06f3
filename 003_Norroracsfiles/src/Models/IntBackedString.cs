using Stylet;
using System;
using System.Windows.Threading;

namespace NorroRa.Models;

/// <summary>
/// Keeps a text entry and an int in step, holding Value inside [minValue, maxValue] whatever is
/// typed.
/// </summary>
public class IntBackedString : PropertyChangedBase
{
    /// <summary>
    /// Debounced: raised once, 500 ms after the last change to Value.
    /// </summary>
    public event EventHandler ValueChangedDelayed;
    public event Action ValueChanged;
    private int minValue;
    private int maxValue;
    private bool isInitialized;
    private int _value;
    public int Value
    {
        get => _value;
        set
        {
            // Events fire only on a real change and only after ResetWithValue has finished, so
            // setup never triggers listeners.
            if ( SetAndNotify(ref _value, value) && isInitialized )
            {
                OnValueChanged();
            }
        }
    }
    private string _valueString;
    public string ValueString { 
        get => _valueString;
        set
        {
            // Text beyond Int32 range, such as "99999999999", fails to parse and is rejected like
            // any other non-numeric text.
            var isIntParseSuccess = Int32.TryParse(value, out var intValue);
            //If we were able to parse it into an int
            if (isIntParseSuccess)
            {
                //If it is inside bounds, set the valueString to the new value and set value to new value
                if (IsWithinBounds(intValue))
                {
                    _valueString = value;
                    Value = intValue;
                }
                //if valueInt is out of bounds, update the value and the _valueString to a constrained within-bounds version of it
                else
                {
                    //Set the string to the number the user typed in
                    _valueString = intValue.ToString();

                    //If we're under the min
                    if (intValue < minValue)
                    {
                        // With bounds 1..10, typing "25" gives Value 10 and text "10", and typing
                        // "-3" gives Value 1 and text "1".
                        Value = minValue;
                        _valueString = minValue.ToString();
                    }
                    if (intValue > maxValue)
                    {
                        Value = maxValue;
                        _valueString = maxValue.ToString();
                    }
                }
            }
            //Parse failure happens when it is empty or is a negative number with only a minus sign so far. In that case,
            //do things slightly differently
            else
            {
                //User emptied the entry box. Allow this for the sake of allowing a user to delete everything and type in a new number
                if (value == "")
                {
                    _valueString = value;
                    //Prefer a zero value if bounds allow it
                    if(minValue > 0)
                    {
                        // With bounds 5..10, an emptied box shows "" while Value is 5.
                        Value = minValue;
                    } else if (maxValue < 0)
                    {
                        Value = maxValue;
                    }
                    else
                    {
                        Value = 0;
                    }
                }
                //just a minus sign, used for negative number entry
                else if (value == "-")
                {
                    //Only allow the dash if the bounds allow a negative number
                    if(maxValue < 0)
                    {
                        _valueString = value;
                        // With bounds -10..-1, the dash alone sets Value to -1.
                        Value = maxValue;
                    }
                    else if (minValue < 0)
                    {
                        //optimistically allow the use of the dash, even though it may be removed without notice
                        _valueString = value;

                        //In this case, reset the _value property to 0 in case the property shares the value
                        //with a listener somewhere, preventing onto an out-of-bounds value. This value will not 
                        //actually be used for the entry box text, because the dash won't be removed until
                        //something outside of the dash is typed
                        Value = 0;
                    }
                }
            }

            // Raised even when nothing was accepted, so the box can pick up the last accepted text
            // in place of rejected input such as letters, or a dash when no negatives are allowed.
            NotifyOfPropertyChange(nameof(ValueString));
        }
    }
    /// <summary>
    /// Created on the constructing thread. Its Tick runs on that thread's dispatcher.
    /// </summary>
    DispatcherTimer delayedValueChangedTimer = new DispatcherTimer();

    public IntBackedString(int initialValue, int minValue = Int32.MinValue, int maxValue = Int32.MaxValue)
    {
        // Runs before the timer is set up. This is fine because isInitialized is still false
        // during it, so the timer is never started there.
        ResetWithValue(initialValue, minValue, maxValue);
        delayedValueChangedTimer.Interval = TimeSpan.FromMilliseconds(500);
        delayedValueChangedTimer.Tick += (s, e) =>
        {
            ValueChangedDelayed?.Invoke(this, null);
            // Stopping here makes the timer one-shot until the next change restarts it.
            delayedValueChangedTimer.Stop();
        };
    }
    private bool IsWithinBounds(int num) => num >= minValue && num <= maxValue;
    /// <summary>
    /// Restarting on every change means rapid typing yields a single delayed event.
    /// </summary>
    private void OnValueChanged()
    {
        ValueChanged?.Invoke();
        delayedValueChangedTimer.Stop();
        delayedValueChangedTimer.Start();
    }
    public void ResetWithValue(int initialValue, int minValue = Int32.MinValue, int maxValue = Int32.MaxValue)
    {
        // Cleared so the values set below raise PropertyChanged but not ValueChanged or the
        // delayed event.
        isInitialized = false;
        this.minValue = minValue;
        this.maxValue = maxValue;
        //A user probably wouldn't want to do this, but might do it accidentally. Just work it out for them, since range is intended to be (min, max)
        if( this.minValue > this.maxValue)
        {
            // For example, bounds given as (10, 1) become min 1, max 10.
            this.minValue = maxValue;
            this.maxValue = minValue;
        }
        // An out-of-range initial value falls back to 0 when 0 is allowed, otherwise to a bound.
        // It is applied through ValueString, so the text and Value agree.
        if ( !IsWithinBounds(initialValue) )
        {
            if (IsWithinBounds(0))
            {
                ValueString = "0";
            } 
            else if (minValue > 0)
            {
                ValueString = minValue.ToString();
            }
            else if(maxValue < 0)
            {
                ValueString = maxValue.ToString();
            }
        } else
        {
            ValueString = initialValue.ToString();
        }        
        isInitialized = true;
    }
}
