/*
 * Holds a bool in three redundant fields and checks on every read that they still agree, throwing
 * an exception if they do not. The setter writes all three fields, and a default-constructed value
 * is set to false on its first read.
 */
using System;

public struct DerpBool {
    private int valueF;
    private bool valueF2;
    private int valueX;
    private bool init;

    public bool Value {
        get {
            if (!init) {
                this.Value = false;
                init = true;
            }

            // Example: true stores 1 and 12350, and (12350 - 12345) / 5 gives 1 back. False stores
            // 2 and 12355, which gives 2.
            int v = (valueX - 12345) / 5;
            if (v != valueF) {
                throw new Exception();
            }

            bool computedValue = false;
            if (v == 1) {
                computedValue = true;
            } else if (v == 2) {
                computedValue = false;
            }

            if (computedValue != valueF2) {
                throw new Exception();
            }

            return computedValue;
        }
        set {
            valueF2 = value;
            valueF = valueF2 ? 1: 2;
            valueX = valueF * 5 + 12345;
        }
    }

    public DerpBool(bool value) {
        valueF = default(int);
        valueF2 = default(bool);
        valueX = default(int);
        init = true;

        Value = value;
    }

    public static implicit operator bool(DerpBool safeBool) {
        return safeBool.Value;
    }

    public static implicit operator DerpBool(bool value) {
        return new DerpBool(value);
    }
}
