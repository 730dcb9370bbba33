# Gateway stand-in (stubs/device): reads /data/config.cfg in the foam stand-in's text format (see
# the top of stubs/foam/foam.c) and prints one line per D channel unit Box.DChannel[n]:
#   ILID|TYPE|VALID|BCHANNELS
# ILID is IlidSlot.IlidIndex, with the cmdlets' defaults (Get-OmInterfaceState): IlidSlot "1",
# IlidIndex a, b, c, d by position (then ?; positions after packing, as FoamPackArray does), IlidType S0 when there are 1 or 4 D channels, S2M when
# there are 2 (else empty); only STRING members count, as getString reads them. VALID is 1 when
# the BOOL CfgValid is set. BCHANNELS: 2 on S0 (BRI), 30 otherwise (PRI).
{ text = text $0 "\n" }

function tok(k, v,   s, p) {
	if (k == "(") {
		p = depth ? path[depth] "/" mname[depth] "[" midx[depth] "]" : ""
		path[++depth] = p
		st[depth] = "type"
		if (match(p, /^\/Box\[0\]\/DChannel\[[0-9]+\]$/)) {
			n = substr(p, 18, length(p) - 18) + 0
			unit[n] = 1
			if (n + 1 > top) top = n + 1
		}
		return
	}
	if (k == ")") {
		if (--depth > 0) midx[depth]++
		return
	}
	s = st[depth]
	if (s == "type") {
		mtype[depth] = v
		st[depth] = "name"
	} else if (s == "name") {
		mname[depth] = v
		st[depth] = "colon"
	} else if (s == "colon") {
		midx[depth] = 0
		st[depth] = "values"
	} else if (s == "values") {
		if (k == ";") st[depth] = "type"
		else if (k == "[") st[depth] = "index"
		else {
			p = path[depth] "/" mname[depth] "[" midx[depth] "]"
			val[p] = v
			typ[p] = mtype[depth]
			midx[depth]++
		}
	} else if (s == "index") {
		midx[depth] = v + 0
		st[depth] = "close"
	} else if (s == "close")
		st[depth] = "values"
}

# get(N, NAME, TYPE, DEFAULT): member NAME of Box.DChannel[N] when it has type TYPE
function get(n, name, type, dflt,   p) {
	p = "/Box[0]/DChannel[" n "]/" name "[0]"
	return (p in val) && typ[p] == type ? val[p] : dflt
}

END {
	len = length(text)
	i = 1
	while (i <= len) {
		c = substr(text, i, 1)
		if (c ~ /[ \t\r\n]/) i++
		else if (c == "#") {
			j = index(substr(text, i), "\n")
			i = j ? i + j : len + 1
		} else if (c == "\"") {
			v = ""
			for (i++; i <= len && (c = substr(text, i, 1)) != "\""; i++) {
				if (c == "\\") {
					c = substr(text, ++i, 1)
					if (c == "n") c = "\n"
					else if (c == "t") c = "\t"
					else if (c == "r") c = "\r"
				}
				v = v c
			}
			i++
			tok("S", v)
		} else if (c == "<") {
			j = index(substr(text, i), ">")
			tok("H", substr(text, i + 1, j - 2))
			i = j ? i + j : len + 1
		} else if (index("()[]:;", c)) {
			tok(c, c)
			i++
		} else {
			v = ""
			while (i <= len && !index(" \t\r\n()[]:;\"<#", c = substr(text, i, 1))) {
				v = v c
				i++
			}
			tok("W", v)
		}
	}
	# the cmdlets count and index the units after packing them (FoamPackArray): gaps close up
	for (n = 0; n < top; n++)
		if (n in unit)
			count++
	dtype = (count == 1 || count == 4) ? "S0" : (count == 2 ? "S2M" : "")
	for (n = k = 0; n < top; n++) {
		if (!(n in unit))
			continue
		type = get(n, "IlidType", "STRING", dtype)
		valid = get(n, "CfgValid", "BOOL", "0")
		valid = (tolower(valid) == "true" || (valid ~ /^-?[0-9]+$/ && valid + 0 != 0)) ? 1 : 0
		printf "%s.%s|%s|%d|%d\n", get(n, "IlidSlot", "STRING", "1"), get(n, "IlidIndex", "STRING", k < 4 ? substr("abcd", k + 1, 1) : "?"),
			type, valid, type == "S0" ? 2 : 30
		k++
	}
}
