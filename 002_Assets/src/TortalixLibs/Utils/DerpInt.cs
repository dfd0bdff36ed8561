/*
 * Holds an int both plainly and as a second derived field, and throws an exception on any read
 * where the two no longer match. A default-constructed value is set to 0 on its first read. The ++
 * and -- operators return new values that go through the same encoding.
 */
using System;

public struct DerpInt {
    private int valueF;
    private int valueX;
    private bool init;

    public int Value {
        get {
            if (!init) {
                this.Value = 0;
                init = true;
            }

            // Example: 5 stores 5 and 123466, and (123466 - 123456) / 2 gives 5 back.
            int v = (valueX - 123456) / 2;

            if (v != valueF) {
                throw new Exception();
            }

            return v;
        }
        set {
            valueF = value;
            valueX = valueF * 2 + 123456;
        }
    }

    public DerpInt(int value) {
        valueF = default(int);
        valueX = default(int);
        init = true;

        Value = value;
    }

    public override string ToString () {
        return Value.ToString();
    }

    public string ToString (string s) {
        return Value.ToString(s);
    }

    public static implicit operator int (DerpInt safeInt) {
        return safeInt.Value;
    }

    public static implicit operator DerpInt (int value) {
        return new DerpInt(value);
    }

    public static DerpInt operator ++ (DerpInt c1) {
      return new DerpInt(c1.Value + 1);
    }  

    public static DerpInt operator -- (DerpInt c1) {
      return new DerpInt(c1.Value - 1);
    }
}
