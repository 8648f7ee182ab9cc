// Stand-in for the original build's hidden string table: it decodes nothing and returns the key as digits.
public static class ap
{
    public static string lp(int key) => key.ToString();
}
