# Gateway stand-in (stubs/device): renders the info commands' answers.
# Reads rows "path<TAB>value" (path parts joined by "/", rows of one element kept together)
# and prints them nested under the element `root` as fmt = xml, json, lua or dot.
# `filter` is a Lua pattern; only rows whose dotted path (without the root) it finds are kept.

function ind(n,   s) { s = ""; while (n-- > 0) s = s "  "; return s }

function xesc(s) { gsub(/&/, "\\&amp;", s); gsub(/</, "\\&lt;", s); gsub(/>/, "\\&gt;", s); return s }

function qesc(s) { gsub(/\\/, "\\\\", s); gsub(/"/, "\\\"", s); gsub(/\t/, "\\t", s); return "\"" s "\"" }

function lkey(k) { return (k ~ /^[A-Za-z_][A-Za-z0-9_]*$/) ? k : "[" qesc(k) "]" }

# Lua pattern -> POSIX extended regular expression (classes, %-escapes, '-' as '*').
function luapat(p,   out, i, c, n, inset, cls) {
	out = ""; inset = 0; n = length(p)
	for (i = 1; i <= n; i++) {
		c = substr(p, i, 1)
		if (c == "%" && i < n) {
			i++; c = substr(p, i, 1)
			cls = ""
			if (c == "a") cls = "[:alpha:]"; else if (c == "d") cls = "[:digit:]"
			else if (c == "l") cls = "[:lower:]"; else if (c == "u") cls = "[:upper:]"
			else if (c == "s") cls = "[:space:]"; else if (c == "w") cls = "[:alnum:]"
			else if (c == "x") cls = "[:xdigit:]"; else if (c == "p") cls = "[:punct:]"
			else if (c == "c") cls = "[:cntrl:]"
			if (cls != "") out = out (inset ? cls : "[" cls "]")
			else if (c ~ /[A-Z]/ && !inset) {
				c = tolower(c)
				if (c == "a") cls = "[:alpha:]"; else if (c == "d") cls = "[:digit:]"
				else if (c == "l") cls = "[:lower:]"; else if (c == "u") cls = "[:upper:]"
				else if (c == "s") cls = "[:space:]"; else if (c == "w") cls = "[:alnum:]"
				else if (c == "x") cls = "[:xdigit:]"; else if (c == "p") cls = "[:punct:]"
				out = out "[^" cls "]"
			}
			else out = out (inset ? c : "\\" c)
		} else if (inset) {
			out = out c
			if (c == "]") inset = 0
		} else if (c == "[") {
			out = out c; inset = 1
			if (substr(p, i + 1, 1) == "^") { out = out "^"; i++ }
			if (substr(p, i + 1, 1) == "]") { out = out "]"; i++ }
		} else if (c == "-") out = out "*"
		else if (c == "{" || c == "}" || c == "|" || c == "\\") out = out "\\" c
		else out = out c
	}
	return out
}

function item(k, text) {
	if (fmt == "json") { printf "%s\n%s%s: %s", (cnt[depth]++ ? "," : ""), ind(depth + 2), qesc(k), text }
}

function enter(k) {
	if (fmt == "xml") print ind(depth + 1) "<" k ">"
	else if (fmt == "lua") print ind(depth + 1) lkey(k) " = {"
	else if (fmt == "json") item(k, "{")
	st[++depth] = k; cnt[depth] = 0
}

function leave() {
	if (fmt == "xml") print ind(depth) "</" st[depth] ">"
	else if (fmt == "lua") print ind(depth) "},"
	else if (fmt == "json") printf "\n%s}", ind(depth + 1)
	depth--
}

function leaf(k, v, rel) {
	if (fmt == "xml") print ind(depth + 1) "<" k ">" xesc(v) "</" k ">"
	else if (fmt == "lua") print ind(depth + 1) lkey(k) " = " qesc(v) ","
	else if (fmt == "json") item(k, qesc(v))
	else print root "." rel "=" v
}

BEGIN {
	FS = "\t"; depth = 0; cnt[0] = 0
	if (filter != "") ere = luapat(filter)
	if (fmt == "xml") print "<" root ">"
	else if (fmt == "lua") print root " = {"
	else if (fmt == "json") printf "{\n  %s: {", qesc(root)
}

{
	val = substr($0, length($1) + 2)
	k = split($1, c, "/")
	rel = c[1]; for (i = 2; i <= k; i++) rel = rel "." c[i]
	if (filter != "" && rel !~ ere) next
	m = 0; while (m < depth && m < k - 1 && st[m + 1] == c[m + 1]) m++
	while (depth > m) leave()
	for (i = m + 1; i < k; i++) enter(c[i])
	leaf(c[k], val, rel)
}

END {
	while (depth > 0) leave()
	if (fmt == "xml") print "</" root ">"
	else if (fmt == "lua") print "}"
	else if (fmt == "json") printf "\n  }\n}\n"
}
