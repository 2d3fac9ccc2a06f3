/*
 * Splits a duration into hours, minutes and seconds text fields for editing and keeps a parsed
 * integer behind each one. Each setter accepts digits or an empty string and ignores other text.
 * After construction each accepted edit raises LengthChanged. InitializeLength turns a total in
 * seconds back into the three fields while holding that event back. GetLengthInSeconds recombines
 * the parsed parts.
 */
using Stylet;
using System;

namespace NorroRa.Models;

public class TimeLengthHolder : PropertyChangedBase
{
    public event Action LengthChanged;
    private bool _initialized;
    private int hoursValue;
    private string _hours;
    private int minutesValue;
    private string _minutes;
    private int secondsValue;
    private string _seconds;
    public string Hours
    {
        get => _hours;
        set
        {
            if(int.TryParse(value, out var parsedInt))
            {
                // A negative number leaves the stored text and value unchanged, but the
                // notification and LengthChanged below still run. Storing parsedInt.ToString()
                // turns "007" into "7".
                if (parsedInt >= 0)
                {
                    _hours = parsedInt.ToString();
                    hoursValue = parsedInt;
                }
            } else if(value == "")
            {
                _hours = value;
                hoursValue = 0;
            }
            else
            {
                // Text that is not a number, such as "1a", leaves the field as it was and raises
                // nothing.
                return;
            }

            NotifyOfPropertyChange(nameof(Hours));
            OnLengthChanged();
        }
    }
    public string Minutes
    {
        get => _minutes;
        set
        {
            if (int.TryParse(value, out var parsedInt))
            {
                if (parsedInt >= 0)
                {
                    _minutes = parsedInt.ToString();
                    minutesValue = parsedInt;
                }
            }
            else if (value == "")
            {
                _minutes = value;
                minutesValue = 0;
            }
            else
            {
                return;
            }
            
            NotifyOfPropertyChange(nameof(Minutes));
            OnLengthChanged();
        }
    }
    public string Seconds
    {
        get => _seconds;
        set
        {
            if (int.TryParse(value, out var parsedInt))
            {
                if (parsedInt >= 0)
                {
                    _seconds = parsedInt.ToString();
                    secondsValue = parsedInt;
                }
            }
            else if (value == "")
            {
                _seconds = value;
                secondsValue = 0;
            }
            else
            {
                return;
            }
            
            NotifyOfPropertyChange(nameof (Seconds));
            OnLengthChanged();
        }
    }
    public TimeLengthHolder()
    {
        // Starting each field as "" sets every parsed part to 0. _initialized is still false here,
        // so no LengthChanged fires.
        Hours = "";
        Minutes = "";
        Seconds = "";
        _initialized = true;
    }
    public TimeLengthHolder(int lengthInSeconds)
    {
        InitializeLength(lengthInSeconds);
    }
    private void InitializeLength(int lengthInSeconds)
    {
        // Clearing the flag stops the three setters below from raising LengthChanged while the
        // fields are rewritten.
        _initialized = false;
        //set hours minutes and seconds from total seconds
        Hours = (lengthInSeconds / 60 / 60).ToString();
        // For example, 3725 seconds gives 1 hour, (3725/60)%60 = 2 minutes and 3725%60 = 5
        // seconds. Hours are not capped, so 90000 seconds gives 25 hours.
        Minutes = ((lengthInSeconds / 60) % 60).ToString();
        Seconds = (lengthInSeconds % 60).ToString();
        _initialized = true;
    }
    public virtual void SetLength(int lengthInSeconds)
    {
        InitializeLength(lengthInSeconds);
    }
    private void OnLengthChanged()
    {
        if(!_initialized) { return; }
        LengthChanged?.Invoke();//Trigger an eventHandle to save the timeline the element is in
    }
    public int GetLengthInSeconds()
    {
        // The parts are not normalised, so a Minutes value of "90" adds 5400 seconds instead of
        // being rejected.
        return (hoursValue * 60 * 60) + (minutesValue * 60) + (secondsValue);
    }
    public TimeSpan GetTimeSpan()
    {
        return TimeSpan.FromSeconds(GetLengthInSeconds());
    }
}
