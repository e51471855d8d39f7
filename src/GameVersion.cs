public sealed class GameVersion : System.IComparable {
	private int[] parts;

	public GameVersion(string version){
		if(!string.IsNullOrEmpty(version)) {
			string[] segments;
			segments=version.Split('.');
			this.parts=new int[segments.Length];
			for(int i=0; i<segments.Length; i++) {
				// A segment that is not an integer, such as "b", counts as 0.
				if(!int.TryParse(segments[i], out this.parts[i])) {
					this.parts[i]=0;
				}
			}
		}
 else {
			this.parts=new int[0];
		}
	}
	private int GetPart(int index){
		int value;
		value=0;
		if(this.parts!=null&&index<this.parts.Length) {
			value=this.parts[index];
		}
		return value;
	}
	public int Major {
		get {
			return this.GetPart(0);
		}
	}
	public int Minor {
		get {
			return this.GetPart(1);
		}
	}
	public int Revision {
		get {
			return this.GetPart(2);
		}
	}
	public int Build {
		get {
			return this.GetPart(3);
		}
	}
	public int CompareTo(object other){
		GameVersion version;
		version=other as GameVersion;
		// Null or a non-GameVersion sorts below this version.
		if((object)version==null) {
			return 1;
		}
		int count;
		count=System.Math.Max(this.parts.Length, version.parts.Length);
		int difference;
		difference=0;
		for(int i=0; i<count; i++) {
			// Stops at the first differing part, e.g. 1.10 against 1.9 gives 10-9 = 1.
			difference=this.GetPart(i)-version.GetPart(i);
			if(difference!=0) {
				break;
			}
		}
		return difference;
	}
	/// <summary>
	/// The left operand must not be null, because the relational operators call CompareTo on it.
	/// </summary>
	public static bool operator >=(GameVersion a, GameVersion b){
		return a.CompareTo(b)>=0;
	}
	public static bool operator <=(GameVersion a, GameVersion b){
		return a.CompareTo(b)<=0;
	}
	public static bool operator >(GameVersion a, GameVersion b){
		return a.CompareTo(b)>0;
	}
	public static bool operator <(GameVersion a, GameVersion b){
		return a.CompareTo(b)<0;
	}
	public static bool operator ==(GameVersion a, GameVersion b){
		return (object)a==null ? (object)b==null : a.CompareTo(b)==0;
	}
	public static bool operator !=(GameVersion a, GameVersion b){
		return !((object)a==null ? (object)b==null : a.CompareTo(b)==0);
	}
	public override bool Equals(object other){
		return this.CompareTo(other)==0;
	}
	public override int GetHashCode(){
		return this.ToString().GetHashCode();
	}
	public override string ToString(){
		return string.Format("{0}.{1}.{2}.{3}", this.Major, this.Minor, this.Revision, this.Build);
	}
	public static string SelectByVersion(string defaultValue, string versionedValue, string minVersion){
		string result;
		result=defaultValue;
		if(!string.IsNullOrEmpty(minVersion)) {
			GameVersion required;
			required=new GameVersion(minVersion);
			GameVersion current;
			current=new GameVersion(GameSettings.BuildVersion);
			// Picks versionedValue once the build reaches minVersion, e.g. minimum 2.1 against
			// build 2.1.3; a null or empty minimum keeps defaultValue.
			if(required<=current) {
				result=versionedValue;
			}
		}
		return result;
	}
}
