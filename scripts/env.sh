# The site's ports, set in one place; every script sources this file. The database stand-in's port
# is the one that web/Config/connectionStrings.config names.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/.run"
SITE_PORT=8080
FASTCGI_PORT=9000
SITE_URL="http://127.0.0.1:$SITE_PORT/"
export MONO_IOMAP=all
